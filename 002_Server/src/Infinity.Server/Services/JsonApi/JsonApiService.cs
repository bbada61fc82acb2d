/*
 * Exposes three HTTP endpoints on the web application: a GET returning the data service's data, a
 * GET returning a default ApiCommand, and a POST that turns a JSON body into an ApiCommand,
 * uppercases its parameter keys and hands it to the command pipeline. The POST responds with
 * whatever the pipeline returns for that command. RegisterEndPoints only maps the routes; the
 * commands themselves run in the pipeline.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using Infinity.Server.Services.CommandPipeline;
using Infinity.Shared;

namespace Infinity.Server.Services.JsonApi
{
    public class JsonApiService
    {
        private readonly CommandPipelineService commandPipelineService;        

        public JsonApiService(CommandPipelineService commandPipelineService)
        {
            this.commandPipelineService = commandPipelineService;
        }

        public void RegisterEndPoints(WebApplication app)
        {   
            // DataService is resolved from dependency injection for each request by the minimal
            // API binder, and its Data is serialized as the response.
            app.MapGet("api/db", (DataService dataService) => dataService.Data);
            // A freshly constructed ApiCommand is returned, so a GET shows the default shape of
            // the object the POST accepts.
            app.MapGet("/api", () => { return new ApiCommand(); });  
            app.MapPost("/api", async ([FromBody] JsonDocument command) =>
            {
                // The body is bound as a System.Text.Json document, and its raw JSON text is then
                // parsed again with Newtonsoft into ApiCommand; a literal JSON null body gives
                // null and the endpoint returns null.
                var apiCommand = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCommand>(command.RootElement.ToString());

                        // Because ToDictionary builds a new map, two keys that differ only in
                        // case, such as "gain" and "Gain", both become "GAIN", and ToDictionary
                        // throws on the duplicate.
                        if (apiCommand != null)
                        {
                            // uppercase the parameter keys (no AS_INT_16(UInt32) paramater this way
                            apiCommand.Parameters = apiCommand.Parameters
                                .ToDictionary(pair => pair.Key.ToUpper(), pair => pair.Value);

                            if (apiCommand != null)
                            {                           
                                return await ActionCommand(apiCommand);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
            });
        }

        private async Task<object?> ActionCommand(ApiCommand command)
        {
            // Passes this service along with the command and awaits completion, so the HTTP
            // response is held until the pipeline has finished the command.
            return await commandPipelineService.EnqueueAndWaitForCompletionAsync(command, this);
        }        
    }
}
