/*
 * Handles key commands from the command pipeline by sending the add, update, remove and query
 * operators to shared helper routines that work on the key store in DataService. An add first
 * removes any key that already holds the same intercom, scene and index, by sending a remove
 * command back through the pipeline. It then adds the new key, looks the stored key up again, and
 * applies setup for its type. That setup fills in talk/listen defaults only where the command left
 * T or L empty, and writes each default both onto the key and into the command's parameters. Party
 * line and IFB keys also adopt the key's intercom into their target through another pipeline
 * command when it is not yet a member.
 */
namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    using Infinity.Server.Services.InfinityApi;
    using Infinity.Shared;
    using Infinity.Shared.Dtos;
    using Infinity.Shared.Dtos.Attributes;
    using Infinity.Shared.Helpers;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using DTOs = Infinity.Shared.Dtos;

    /// <summary>
    /// Each collaborator is injected once through the constructor, and every member reads these
    /// fields without replacing them.
    /// </summary>
    public class KeyCommandProcessor : ICommandProcessor
    {
        private DataService DataService;

        private InfinityApiService ApiService;

        private CommandPipelineService CommandPipelineService;

        private Security.SecurityService SecurityService;

        public KeyCommandProcessor(
            DataService dataService,
            InfinityApiService apiService,
            CommandPipelineService commandPipelineService,
            Security.SecurityService securityService)
        {
            DataService = dataService;
            ApiService = apiService;
            CommandPipelineService = commandPipelineService;
            SecurityService = securityService;
            // The processor reports itself for the Key command string.
            CommandString = CommandStrings.Key;
        }

        [Ignore]
        public CommandStrings CommandString { get; }

        /// <summary>
        /// Processes key commands based on their operator
        /// </summary>
        public async Task ProcessCommandAsync(ICommand command)
        {
            string? keyId = command.Id;
            string? scene = command.GetParameter<string>("SCENEID");

            // Operators outside these four fall through the switch, so the command is ignored
            // without an error.
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await HandleAddAsync(command);
                    break;
                case CommandOperators.Update:
                    // Update is the only operator that runs synchronously here, and it receives no
                    // scene value.
                    CommandProcessorHelpers.PerformUpdate(DataService.Data.Keys, keyId, command);
                    break;
                case CommandOperators.Remove:
                    // Remove receives the pipeline and security services because the shared helper
                    // may need them alongside the data store.
                    await CommandProcessorHelpers.PerformRemove(DataService.Data.Keys, keyId, scene, command, CommandPipelineService, DataService, SecurityService);
                    break;
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync(DataService.Data.Keys, keyId, scene, ApiService, command.Origin);
                    break;
            }
        }

        /// <summary>
        /// Handles the add command for keys, including group membership, IFB, and party line setup
        /// </summary>
        private async Task HandleAddAsync(ICommand command)
        {
            string? keyId = command.Id;
            string? scene = command.GetParameter<string>("SceneId");

            // Delete any existing key with the same IntercomId, SceneId, and Index before adding
            await DeleteCurrentKey(command, scene);

            // When the command has no id, nothing is added and the type setup below is skipped.
            // The earlier delete of a key in the same slot has still run.
            var key = !string.IsNullOrEmpty(keyId) ? CommandProcessorHelpers.PerformAdd(DataService.Data.Keys, command, CommandPipelineService, DataService, SecurityService) : null;

            if (!string.IsNullOrEmpty(keyId) && key is not null)
            {
                // Type setup works on the key object held in the store, fetched by id and scene,
                // rather than on the value that PerformAdd returned.
                var keyObject = DataService.Data.Keys.GetKey(keyId, scene);

                if (keyObject is not null)
                {
                    // Key types not listed here get no extra setup after they are added.
                    switch (keyObject.Type)
                    {
                        case KeyTypes.Group:
                            HandleGroupMembershipAsync(command, keyObject);
                            break;
                        case KeyTypes.Ifb:
                            await HandleIfbMembershipAsync(command, keyObject);
                            break;
                        case KeyTypes.PartyLine:
                            await HandlePartyLineMembershipAsync(command, keyObject);
                            break;
                        case KeyTypes.Intercom:
                            SetKeySourceLabel(keyObject, command);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes an existing key that matches sceneId, intercomId, and index
        /// </summary>
        private async Task DeleteCurrentKey(ICommand command, string? scene)
        {
            var intercomId = command.GetParameter<string>("IntercomId");
            var index = command.GetParameter<int>("Index");
            // A key slot is identified by intercom, scene and index together. Only the first match
            // is removed, so any further duplicates stay.
            var firstKey = DataService.Data.Keys.FirstOrDefault(x => x.IntercomId == intercomId && x.SceneId == scene && x.Index == index);

            if (firstKey is not null)
            {
                // The removal goes through the pipeline as a full Remove command with this
                // processor as the sender, so it follows the same remove path as an external
                // command.
                await CommandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Key(firstKey.Id).Remove().SceneId(scene), this);
            }
        }

        /// <summary>
        /// Sets the label and default TL/LTL values for direct intercom keys
        /// </summary>
        private void SetKeySourceLabel(Key key, ICommand command)
        {
            var trgtSourceId = command.GetParameter<string>("AssignmentId");
            var scene = command.GetParameter<string>("SceneId");

            // When there is no AssignmentId, the label stays unchanged but the T/L defaults below
            // still apply.
            if (!string.IsNullOrEmpty(trgtSourceId))
            {
                var source = DataService.Data.Sources.GetSource(trgtSourceId, scene);

                // Temporary sources do not give their name to the key, so the key keeps whatever
                // label it already has.
                if (source is not null && !source.IsTemp)
                {
                    key.Label = source.Name;
                }
            }

            if (string.IsNullOrEmpty(command.GetParameter<string>("T")))
            {
                // The chained assignment sets the key's T and copies the same value into the
                // command. Anything that reads this command afterward then sees the default the
                // key was given.
                command.Parameters["T"] = key.T = RoleTL.Talk;
            }

            if (string.IsNullOrEmpty(command.GetParameter<string>("L")))
            {
                command.Parameters["L"] = key.L = RoleTL.Listen;
            }
        }

        /// <summary>
        /// Sets default TL/LTL values for group membership keys
        /// </summary>
        private void HandleGroupMembershipAsync(ICommand command, Key targetKey)
        {
            var targetIntercomId = targetKey.IntercomId;
            var targetGroupId = targetKey.AssignmentId;
            var scene = targetKey.SceneId;

            // Defaults apply only when the key names both an intercom and a group, and that group
            // exists in the same scene. Otherwise T and L stay as the command left them.
            if (!string.IsNullOrEmpty(targetIntercomId) && !string.IsNullOrEmpty(targetGroupId))
            {
                var targetGroup = DataService.Data.Groups.GetGroup(targetGroupId, scene);

                if (targetGroup is not null)
                {
                    if (string.IsNullOrEmpty(command.GetParameter<string>("T")))
                    {
                        // For example, a group key added with neither T nor L ends up with T =
                        // Listen and L = ListenWhileTalk, on both the key and the command.
                        command.Parameters["T"] = targetKey.T = RoleTL.Listen;
                    }

                    if (string.IsNullOrEmpty(command.GetParameter<string>("L")))
                    {
                        command.Parameters["L"] = targetKey.L = RoleTL.ListenWhileTalk;
                    }
                }
            }
        }

        /// <summary>
        /// Sets default TL/LTL values for party line membership keys
        /// </summary>
        private async Task HandlePartyLineMembershipAsync(ICommand command, Key targetKey)
        {
            var targetIntercomId = targetKey.IntercomId;
            var targetPartyLineId = targetKey.AssignmentId;
            var scene = targetKey.SceneId;

            if (!string.IsNullOrEmpty(targetIntercomId) && !string.IsNullOrEmpty(targetPartyLineId))
            {
                // Party line keys get the same Listen/ListenWhileTalk defaults as group keys, and
                // they also ensure membership.
                var targetPartyLine = DataService.Data.PartyLines.GetPartyLine(targetPartyLineId, scene);

                if (targetPartyLine is not null)
                {
                    if (string.IsNullOrEmpty(command.GetParameter<string>("T")))
                    {
                        command.Parameters["T"] = targetKey.T = RoleTL.Listen;
                    }

                    if (string.IsNullOrEmpty(command.GetParameter<string>("L")))
                    {
                        command.Parameters["L"] = targetKey.L = RoleTL.ListenWhileTalk;
                    }

                    // When the party line has a null Intercoms list, no adopt is sent at all.
                    // Adopting happens only when a list exists and lacks this intercom.
                    if (targetPartyLine.Intercoms is not null && !targetPartyLine.Intercoms.Contains(targetIntercomId))
                    {
                        // Membership is changed through a pipeline command and not by editing the
                        // list directly, so the adopt is processed like any other PartyLine
                        // command.
                        await CommandPipelineService.ExecuteCommandAsync(ApiCommand.Create().PartyLine(targetPartyLineId).Adopt("Intercom", targetIntercomId, scene), this);
                    }
                }
            }
        }

        /// <summary>
        /// Sets default TL/LTL values for IFB membership keys
        /// </summary>
        private async Task HandleIfbMembershipAsync(ICommand command, Key targetKey)
        {
            var targetIntercomId = targetKey.IntercomId;
            var targetIfbId = targetKey.AssignmentId;
            var scene = targetKey.SceneId;

            if (!string.IsNullOrEmpty(targetIntercomId) && !string.IsNullOrEmpty(targetIfbId))
            {
                var targetIfb = DataService.Data.Ifbs.GetIfb(targetIfbId, scene);

                if (targetIfb is not null)
                {
                    // Whether the IFB has a reverse source decides the L default. With one, L
                    // becomes ListenWhileTalk. Without one, L becomes Talk. T defaults to Listen
                    // in both cases.
                    if (!string.IsNullOrEmpty(targetIfb.ReverseSource))
                    {
                        if (string.IsNullOrEmpty(command.GetParameter<string>("T")))
                        {
                            command.Parameters["T"] = targetKey.T = RoleTL.Listen;
                        }

                        if (string.IsNullOrEmpty(command.GetParameter<string>("L")))
                        {
                            command.Parameters["L"] = targetKey.L = RoleTL.ListenWhileTalk;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(command.GetParameter<string>("T")))
                        {
                            command.Parameters["T"] = targetKey.T = RoleTL.Listen;
                        }

                        if (string.IsNullOrEmpty(command.GetParameter<string>("L")))
                        {
                            // For example, if an IFB has an empty ReverseSource and the command
                            // gives T but not L, T keeps the given value and L becomes Talk.
                            command.Parameters["L"] = targetKey.L = RoleTL.Talk;
                        }
                    }

                    // Membership is checked through ContainsIntercom, not by a direct list lookup
                    // as for party lines. A null Intercoms list still skips the adopt.
                    if (targetIfb.Intercoms is not null && !targetIfb.ContainsIntercom(targetIntercomId))
                    {
                        // The intercom is adopted into the IFB with a PRIORITY parameter of 1,
                        // sent through the pipeline with this processor as the sender.
                        await CommandPipelineService.ExecuteCommandAsync(ApiCommand.Create().Ifb(targetIfbId).Adopt("Intercom", targetIntercomId, scene).AddParameter("PRIORITY", 1), this);
                    }
                }
            }
        }
    }
}
