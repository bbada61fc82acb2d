/*
 * Serves a GET endpoint for the per-device API objects held in ApiCache.DeviceApis, with three
 * modes chosen by the query. With no id, it compares each cached entry against one built fresh
 * from the database. With generateNew, it builds a fresh entry for the given id. Otherwise it
 * returns the cached entry. Fresh entries come from ApiD.FromIntercom, which uses only intercom
 * records with an empty SceneId and is passed the Panels:FilterCus setting.
 */
using Infinity.Server.Services;
using Infinity.Server.Services.IntercomApi;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Channels;

namespace Infinity.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ApiCacheController : ControllerBase
    {
        private DataService DataService { get; set; }
        private IConfiguration Configuration { get; set; }
        public ApiCacheController(DataService dataService, IConfiguration configuration)
        {
            DataService = dataService;
            Configuration = configuration;
        }

        [HttpGet()]
        public IActionResult Get([FromQuery] string id, [FromQuery] bool? generateNew, [FromQuery] bool? showDiff)
        {
            if (string.IsNullOrEmpty(id))
            {
                var diffs = new Dictionary<string, bool>();
                foreach (var api in ApiCache.DeviceApis)
                {
                    var cacheApi = api.Value;
                    // Entries cached under an empty key are skipped.
                    if (string.IsNullOrEmpty(api.Key))
                    {
                        continue;
                    }
                    // An entry whose intercom record is not found is left out of the result map
                    // entirely.
                    var deviceDb = DataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == api.Key && string.IsNullOrEmpty(x.SceneId));
                    if (deviceDb != null)
                    {
                        var newApi = ApiD.FromIntercom(deviceDb, DataService, Configuration.GetValue<bool>("Panels:FilterCus"));
                        // The value stored is true when the cached and fresh objects are equal, so
                        // true means nothing has changed.
                        var diff = cacheApi.Equals(newApi);
                        diffs.Add(api.Key, diff);
                    }
                }
                return Ok(diffs);
            }

            if (generateNew ?? false)
            {
                var deviceDb = DataService.Data.Intercoms.ToArray().FirstOrDefault(x => x.Id == id && string.IsNullOrEmpty(x.SceneId));
                if (deviceDb != null)
                {
                    var api = ApiD.FromIntercom(deviceDb, DataService, Configuration.GetValue<bool>("Panels:FilterCus"));
                    return Ok(api);
                }
                // The id has no intercom record, or the record has a SceneId.
                return NotFound();
            }

            try
            {
                // Any exception from the lookup, such as one for an id that is not cached, is
                // caught below and returned as 400 with its message.
                var apiCached = ApiCache.DeviceApis[id];
                if (apiCached != null)
                {
                    return Ok(apiCached);
                }
                return NotFound();
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
    }
}
