/*
 * Handles zone commands from the command pipeline. Add, Update, Remove and Query go to shared
 * helpers along with the live zone list, while Adopt and Release edit a zone's member list
 * directly. One Adopt or Release command may name several members, one parameter per member type
 * keyed by the type's name, and each is handled separately. Problems are reported by adding errors
 * to the command rather than by throwing. Empty zone or member ids are ignored without an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors
{
    public class ZoneCommandProcessor : ICommandProcessor
    {
        public ZoneCommandProcessor(
            DataService dataService,
            InfinityApiService apiService,
            CommandPipelineService commandPipelineService,
            SecurityService securityService)
        {
            _dataService = dataService;
            _infinityApiService = apiService;
            _commandPipelineService = commandPipelineService;
            _securityService = securityService;
        }
    
        [Ignore]
        public CommandStrings CommandString => CommandStrings.Zone;
        
        public async Task ProcessCommandAsync(ICommand command)
        {
            // Id names the zone acted on; SCENEID, when present, is passed only to Remove and
            // Query.
            var Id = command.Id;
            var sceneId = command.GetParameter<string>("SCENEID");
            
            // Operators not listed here are ignored without any error.
            switch (command.CommandOperator)
            {
                case CommandOperators.Add:
                    await CommandProcessorHelpers.PerformAdd(_dataService.Data.Zones, command, _commandPipelineService, _dataService, _securityService);
                    break;
                case CommandOperators.Update:
                    // Update is the only delegated branch that is not awaited, and it gets no
                    // scene id.
                    CommandProcessorHelpers.PerformUpdate(_dataService.Data.Zones, Id, command);
                    break;
                
                case CommandOperators.Remove:
                    await CommandProcessorHelpers.PerformRemove(_dataService.Data.Zones, Id,sceneId, command, _commandPipelineService, _dataService, _securityService);
                    break;
                
                case CommandOperators.Query:
                    await CommandProcessorHelpers.PerformQueryAsync(_dataService.Data.Zones, Id, sceneId, _infinityApiService, command.Origin);
                    break;
                
                case CommandOperators.Adopt:
                    HandleAdopt(command);
                    break;
                
                case CommandOperators.Release:
                    HandleRelease(command);
                    break;
            }
        }

        /// <summary>
        /// Checks all thirteen member types in turn, so one command can adopt, for example, a
        /// Source and a Node into the same zone. The parameter name tested here, nameof the type,
        /// must match the typeof(T).Name that HandleAdoptMember reads, or the member id is looked
        /// up under a different key.
        /// </summary>
        public void HandleAdopt(ICommand command)
        {
            if (command.ContainsParameter(nameof(Intercom), true)) HandleAdoptMember(command, CommandStrings.Intercom, _dataService.Data.Intercoms);
            if (command.ContainsParameter(nameof(Source), true)) HandleAdoptMember(command, CommandStrings.Source, _dataService.Data.Sources);
            if (command.ContainsParameter(nameof(Destination), true)) HandleAdoptMember(command, CommandStrings.Destination, _dataService.Data.Destinations);
            if (command.ContainsParameter(nameof(GpiPort), true)) HandleAdoptMember(command, CommandStrings.GpiPort, _dataService.Data.GpiPorts);
            if (command.ContainsParameter(nameof(GpoPort), true)) HandleAdoptMember(command, CommandStrings.GpoPort, _dataService.Data.GpoPorts);
            if (command.ContainsParameter(nameof(ExpansionPanel), true)) HandleAdoptMember(command, CommandStrings.ExpansionPanel, _dataService.Data.ExpansionPanels);
            if (command.ContainsParameter(nameof(Group), true)) HandleAdoptMember(command, CommandStrings.Group, _dataService.Data.Groups);
            if (command.ContainsParameter(nameof(Ifb), true)) HandleAdoptMember(command, CommandStrings.Ifb, _dataService.Data.Ifbs);
            if (command.ContainsParameter(nameof(PartyLine), true)) HandleAdoptMember(command, CommandStrings.PartyLine, _dataService.Data.PartyLines);
            if (command.ContainsParameter(nameof(VirtualPort), true)) HandleAdoptMember(command, CommandStrings.VirtualPort, _dataService.Data.VirtualPorts);
            if (command.ContainsParameter(nameof(Node), true)) HandleAdoptMember(command, CommandStrings.Node, _dataService.Data.Nodes);
            if (command.ContainsParameter(nameof(Scene), true)) HandleAdoptMember(command, CommandStrings.Scene, _dataService.Data.Scenes);
            // A zone can itself be adopted as a member of another zone.
            if (command.ContainsParameter(nameof(Zone), true)) HandleAdoptMember(command, CommandStrings.Zone, _dataService.Data.Zones);
        }

        /// <summary>
        /// Mirrors HandleAdopt, but release looks only inside the zone and needs no live list, so a
        /// member can be released even after its object has left the live state.
        /// </summary>
        public void HandleRelease(ICommand command)
        {
            if (command.ContainsParameter(nameof(Intercom), true)) HandleReleaseMember<Intercom>(command, CommandStrings.Intercom);
            if (command.ContainsParameter(nameof(Source), true)) HandleReleaseMember<Source>(command, CommandStrings.Source);
            if (command.ContainsParameter(nameof(Destination), true)) HandleReleaseMember<Destination>(command, CommandStrings.Destination);
            if (command.ContainsParameter(nameof(GpiPort), true)) HandleReleaseMember<GpiPort>(command, CommandStrings.GpiPort);
            if (command.ContainsParameter(nameof(GpoPort), true)) HandleReleaseMember<GpoPort>(command, CommandStrings.GpoPort);
            if (command.ContainsParameter(nameof(ExpansionPanel), true)) HandleReleaseMember<ExpansionPanel>(command, CommandStrings.ExpansionPanel);
            if (command.ContainsParameter(nameof(Group), true)) HandleReleaseMember<Group>(command, CommandStrings.Group);
            if (command.ContainsParameter(nameof(Ifb), true)) HandleReleaseMember<Ifb>(command, CommandStrings.Ifb);
            if (command.ContainsParameter(nameof(PartyLine), true)) HandleReleaseMember<PartyLine>(command, CommandStrings.PartyLine);
            if (command.ContainsParameter(nameof(VirtualPort), true)) HandleReleaseMember<VirtualPort>(command, CommandStrings.VirtualPort);
            if (command.ContainsParameter(nameof(Node), true)) HandleReleaseMember<Node>(command, CommandStrings.Node);
            if (command.ContainsParameter(nameof(Scene), true)) HandleReleaseMember<Scene>(command, CommandStrings.Scene);
            if (command.ContainsParameter(nameof(Zone), true)) HandleReleaseMember<Zone>(command, CommandStrings.Zone);
        }
        
        /// <summary>
        /// Adds the member named by the command to the zone whose id is command.Id. A missing
        /// member or zone adds an error to the command. A member already in the zone with the same
        /// id and command string is left alone, so repeating an adopt creates no duplicate.
        /// </summary>
        void HandleAdoptMember<T>(ICommand command, CommandStrings commandString, IList<T> list) 
            where T : DataObjectBase, IZoneMember
        {
            var id = command.Id;
            var memberId = command.GetParameter<string>(typeof(T).Name);
            
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(memberId))
            {
                var member = FindMember(list, memberId);
                
                if (member != null)
                {
                    var zone = FindZone(id);

                    if (zone != null)
                    {
                        // check to see if the member is already in the zone
                        var existingMember = FindExistingMemberInZone(memberId, zone, commandString);

                        // The new entry stores only the member's id and its own CommandString, not
                        // the object itself.
                        if (existingMember == null)
                        {
                            // add the member to the zone
                            zone?.Members?.Add(new ZoneMember
                            {
                                MemberId = member.Id,
                                CommandString = member.CommandString
                            });
                        }
                    }
                    else command.AddError($"can't add {commandString} to zone {id} because the zone {id} doesn't exist.");
                }
                else command.AddError($"can't add {commandString} to zone {id} because the {commandString} {memberId} doesn't exist in the live state.");
            }
        }

        /// <summary>
        /// Matches on both id and command string, so a Source and a Node that share an id count as
        /// different members.
        /// </summary>
        static ZoneMember FindExistingMemberInZone(string memberId, Zone targetZone, CommandStrings commandString = CommandStrings.Unknown) 
            => targetZone?.Members?.FirstOrDefault(x => x.MemberId == memberId && x.CommandString == commandString);

        Zone FindZone(string zoneId)
            => _dataService.Data.Zones.GetZone(zoneId);
        
        /// <summary>
        /// For types that can belong to a scene, objects with a non-empty SceneId are skipped. If
        /// Source S1 appears once with an empty SceneId and once with SceneId "A", the first is
        /// returned whatever the list order.
        /// </summary>
        static T FindMember<T>(IList<T> list, string memberId)  where T : DataObjectBase, IZoneMember
        {
            if (typeof(ISceneMember).IsAssignableFrom(typeof(T)))
                return new Func<T>(() => list.FirstOrDefault(x => x.Id == memberId && string.IsNullOrEmpty(((ISceneMember)x).SceneId)))();
            
            return new Func<T>(() => list.FirstOrDefault(x => x.Id == memberId))();
        }
        
        /// <summary>
        /// Removes the zone entry for the named member, matched by id and command string. A missing
        /// zone, or a member that is not in the zone, adds an error.
        /// </summary>
        void HandleReleaseMember<T>(ICommand command, CommandStrings commandString) 
            where T : DataObjectBase, IZoneMember
        {
            var id = command.Id;
            var memberId = command.GetParameter<string>(typeof(T).Name);
            
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(memberId))
            {
                var zone = FindZone(id);
                
                if (zone != null)
                {
                    var existingMember = FindExistingMemberInZone(memberId, zone, commandString);
                    
                    if(existingMember != null)
                    {
                        zone?.Members?.Remove(existingMember);
                    }
                    else command.AddError($"can't release {commandString} from zone {id} because the {commandString} {memberId} isn't a member of the zone.");
                }
                else command.AddError($"can't release {commandString} from zone {id} because the zone {id} doesn't exist.");
            }
        }

        /// <summary>
        /// Injected services; _dataService.Data holds the live lists that the branches above read
        /// and change.
        /// </summary>
        DataService _dataService;
        InfinityApiService _infinityApiService;
        CommandPipelineService _commandPipelineService;
        SecurityService _securityService;
    }
}
