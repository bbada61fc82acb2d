/*
 * Exposes the whole application data model as JSON. GET returns it indented, POST replaces it
 * wholesale and resets the services that depend on it, and the renders endpoint reports a device's
 * render budget. Every endpoint receives its services as action parameters rather than through a
 * constructor. Failures come back as JSON-serialized ErrorResult strings or as RenderBudgetResult
 * objects.
 */
using Microsoft.AspNetCore.Mvc;
using Infinity.Server.Services;
using Infinity.Shared.Dtos;
using Infinity.Server.Services.Renderers;
using System.Text.Json;
using Infinity.Shared;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared.Helpers;
using Infinity.Server.Services.LivewireAdvertisement;
using Infinity.Server.Services.Lwrp;
using Infinity.Server.Services.Docker;

namespace Infinity.Server.Controllers;

[Route("/[controller]")]
[ApiController]
public class DatabaseController : ControllerBase
{
    /// <summary>
    /// Shared by all serialization here; indentation makes GET output and error bodies readable.
    /// </summary>
    private static readonly JsonSerializerOptions options = new()
    {
        WriteIndented = true
    };

    [HttpPost]
    public ActionResult SetDatabase(
        DataService dataService,
        CommandPipelineService commandPipelineService,
        ILivewireAdvertisementService livewireAdvertisementService,
        LwrpService lwrpService,
        DockerService dockerService,
        [FromBody] System.Text.Json.JsonElement inputData)
    {
        if (dataService == null)
        {
            var errorObject = new ErrorResult<string>("DataService is required.");
            return BadRequest(System.Text.Json.JsonSerializer.Serialize(errorObject, options));
        }

        try
        {
            // A body of JSON null deserializes to null and is rejected below; malformed or
            // type-mismatched JSON throws and ends in the 500 branch.
            var dataObject = JsonSerializer.Deserialize<Data>(inputData, options);

            if (dataObject == null)
            {
                var errorObject = new ErrorResult<string>("Input data is invalid or empty.");
                return BadRequest(JsonSerializer.Serialize(errorObject, options));
            }

            // The new data is assigned first so that the flag resets below act on it; online and
            // error flags saved in the posted data do not carry over.
            dataService.Data = dataObject;
            commandPipelineService.EnqueueCommand(ApiCommandHelpers.System(ApiCommand.Create()), this);
            dataService.Data.Intercoms.ForEach(x => x.IsOnline = false);
            dataService.Data.Intercoms.ForEach(x => x.IsErrorState = false);
            dataService.Data.ExpansionPanels.ForEach(x => x.IsErrorState = false);
            dataService.Data.Nodes.ForEach(x => x.IsOnline = false);
            dataService.Data.Nodes.ForEach(x => x.IsErrorState = false);

            // Listeners, LWRP clients and Docker are reset against the new data; the task from
            // RestartAsync is not awaited.
            livewireAdvertisementService.RestartListeners();
            lwrpService.RemoveAllClients();
            dockerService.RestartAsync();

            return Ok(new OkResult<string>("Database updated successfully."));
        }
        catch (System.Text.Json.JsonException ex)
        {
            // Only JSON errors are mapped to 500; any other exception leaves this action
            // unhandled.
            var errorResponse = new ErrorResult<string, string>("Failed to deserialize data.", ex.Message);
            return StatusCode(500, JsonSerializer.Serialize(errorResponse, options));
        }
    }

    [HttpGet]
    public ActionResult<string> Get(DataService dataService)
    {
        // These headers stop browsers and proxies from caching the data, so a reload after a POST
        // shows the new data.
        Response.Headers.CacheControl = "no-cache, no-store, must-revalidate";
        Response.Headers.Pragma = "no-cache";
        Response.Headers.Expires = "0";

        if (dataService == null)
        {
            var errorObject = new ErrorResult<string>("DataService is required.");
            return BadRequest(System.Text.Json.JsonSerializer.Serialize(errorObject, options));
        }

        try
        {
            var jsonObject = JsonSerializer.Serialize(dataService.Data, options);
            return Ok(jsonObject);
        }
        catch (System.Text.Json.JsonException ex)
        {
            var errorResponse = new ErrorResult<string, string>("Failed to serialize data.", ex.Message);
            return StatusCode(500, System.Text.Json.JsonSerializer.Serialize(errorResponse, options));
        }
    }

    [HttpGet("renders")]
    public ActionResult<RenderBudgetResult> GetRenderBudget(
        RendererService rendererService,
        DataService dataService,
        PanelTypes panelType,
        string id)
    {
        if (rendererService == null)
        {
            return BadRequest(new RenderBudgetResult(0, 0, "RendererService is required."));
        }

        if (dataService == null)
        {
            return BadRequest(new RenderBudgetResult(0, 0, "DataService is required."));
        }

        if (string.IsNullOrWhiteSpace(id))
        {
            return BadRequest(new RenderBudgetResult(0, 0, "ID is required."));
        }

        // The maximum budget comes from the panel type and the used amount from the stored device.
        // Any type other than Expansion is looked up among intercoms.
        var maxRenderBudget = rendererService.GetBaseRenderBudget(panelType);

        var isExpansionPanel = panelType == PanelTypes.Expansion;

        var usedRenderBudget = isExpansionPanel ? dataService.Data.ExpansionPanels.GetExpansionPanel(id)?.RenderBudget : dataService.Data.Intercoms.GetIntercom(id)?.RenderBudget;

        // An unknown id returns 404 with the maximum but 0 used; e.g. Expansion with a missing id
        // 'x' gives (max, 0, "Expansion panel with ID 'x' not found.").
        if (!usedRenderBudget.HasValue)
        {
            var deviceType = isExpansionPanel ? "Expansion panel" : "Intercom";
            return NotFound(new RenderBudgetResult(maxRenderBudget, 0, $"{deviceType} with ID '{id}' not found."));
        }

        // The list holds every renderer whose DeviceId matches, and it is empty when none do.
        var renderers = dataService.Data.Renderers.Where(x => x.DeviceId == id)?.ToList();

        return Ok(new RenderBudgetResult(maxRenderBudget, usedRenderBudget.Value, string.Empty, renderers));
    }
}
