/*
 * Serves a GET endpoint that returns the adverts the advertisement service has recorded as seen.
 * It only works when the injected service is a LivewireAdvertisementService2; any other
 * implementation gets 400 Bad Request.
 */
using Infinity.Server.Services.LivewireAdvertisement;
using Microsoft.AspNetCore.Mvc;

namespace Infinity.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AdvertController : ControllerBase
    {
        private ILivewireAdvertisementService _livewireAdvertisementService;

        public AdvertController(ILivewireAdvertisementService livewireAdvertisementService)
        {
            _livewireAdvertisementService = livewireAdvertisementService;
        }

        [HttpGet()]
        public IActionResult Get()
        {
            // Only this concrete class exposes GetSeenAdverts, so the interface alone cannot
            // answer the request.
            if (_livewireAdvertisementService is LivewireAdvertisementService2 reader)
            {
                return Ok(reader.GetSeenAdverts());
            }
            else
            {
                return BadRequest();
            }
        }
    }
}
