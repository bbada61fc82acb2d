/*
 * Handles CustomColour commands against the in-memory CustomColours list, choosing behaviour by
 * command operator. AddUpdate maintains a short palette of recent colours: it removes entries with
 * the same colour value through Remove commands, adds the colour, then removes the first entries
 * until at most nine remain. The other operators hand off to the shared list helpers; operators
 * not listed are ignored.
 */
using Infinity.Server.Services.CommandPipeline.CommandProcessors;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

public class CustomColourCommandProcessor : ICommandProcessor
{
    private DataService _dataService;
    private CommandPipelineService _commandPipelineService;
    private SecurityService _securityService;
    private InfinityApiService _infinityApiService;

    public CustomColourCommandProcessor(DataService dataService, CommandPipelineService commandPipelineService, SecurityService securityService, InfinityApiService apiService)
    {
        _dataService = dataService;
        _commandPipelineService = commandPipelineService;
        _securityService = securityService;
        _infinityApiService = apiService;
    }

    public CommandStrings CommandString => CommandStrings.CustomColour;

    public async Task ProcessCommandAsync(ICommand command)
    {
        var id = command.Id;
        // The scene is only passed on to Remove and Query; it affects lookups there only if
        // CustomColour is a scene member.
        var scene = command.GetParameter<string>("SCENEID");
        switch (command.CommandOperator)
        {
            case CommandOperators.AddUpdate:
                var colour = command.GetParameter<string>("ColourValue");
                // A missing or empty ColourValue makes AddUpdate do nothing.
                if (!string.IsNullOrEmpty(colour))
                {
                    // Handle the custom pallet
                    var palletList = _dataService.Data.CustomColours.Where(x => x.ColourValue == colour).ToList();
                    // Each entry with the same colour is removed by sending a Remove command
                    // through the pipeline with this processor as origin, rather than editing the
                    // list directly.
                    foreach (var pll in palletList)
                        await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.CustomColour(ApiCommand.Create(), pll.Id)), this);

                    // ToArray takes a snapshot before the check; the add runs only if no entry
                    // with this colour remains, so when the removals above have taken effect a
                    // re-picked colour is appended again as the newest entry.
                    if (!_dataService.Data.CustomColours.ToArray().Any(x => x.ColourValue == colour))
                        await _dataService.Data.CustomColours.PerformAdd<CustomColour>(command, _commandPipelineService, _dataService, _securityService);

                    // Only resize the swatch buffer if we have too much... 
                    while (_dataService.Data.CustomColours.Count > 9)
                    {
                        // The loop ends only when Count drops to nine, so each Remove command must
                        // shrink the list; with eleven colours the first two are removed, the
                        // oldest since adds append to the end.
                        var cc = _dataService.Data.CustomColours.First()?.Id;
                        if (cc != null)
                            await _commandPipelineService.ExecuteCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.CustomColour(ApiCommand.Create(), cc)), this);
                    }
                }
                break;

            case CommandOperators.Update:
                // The returned object is discarded; an id with no match leaves the list unchanged.
                _dataService.Data.CustomColours.PerformUpdate(id, command);
                break;

            case CommandOperators.Remove:
                await _dataService.Data.CustomColours.PerformRemove(id, scene, command, _commandPipelineService, _dataService, _securityService);
                break;

            case CommandOperators.Query:
                // Replies go only to the requesting origin; the returned flag is not used.
                await _dataService.Data.CustomColours.PerformQueryAsync(id, scene, _infinityApiService, command.Origin);
                break;

            case CommandOperators.Add:
                await _dataService.Data.CustomColours.PerformAdd<CustomColour>(command, _commandPipelineService, _dataService, _securityService);
                break;
        }
    }
}
