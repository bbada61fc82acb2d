/*
 * Converts an old party-line record into the shared PartyLine, copying identity, colours, sources
 * and destinations. Its single Intercoms list is split in two: entries starting with
 * "Virtual_Port" go to VirtualPorts and the rest stay in Intercoms. Talk and listen roles are
 * reset to Disabled and volume to 0, whatever the old record held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade
{
    public static class PartyLineConverter
    {
        public static PartyLine Convert(Party partyLine)
        {
            var returnPartyLine = new PartyLine();
            returnPartyLine.Id = partyLine.ID;
            returnPartyLine.BackgroundColour = partyLine.BackgroundColour;
            returnPartyLine.Destinations = partyLine.Destinations;
            returnPartyLine.ForegroundColour = partyLine.ForegroundColour;
            returnPartyLine.Intercoms = CalculateIntercoms(partyLine);
            returnPartyLine.IsManual = partyLine.IsManual.StringToBoolean();
            returnPartyLine.SceneId = DataMigrator.Nullify(partyLine.Scene);
            returnPartyLine.T = RoleTL.Disabled;
            returnPartyLine.L = RoleTL.Disabled;
            returnPartyLine.LastSceneAction = partyLine.LastSceneAction;
            returnPartyLine.Name = partyLine.Name;
            returnPartyLine.Sources = partyLine.Sources;
            returnPartyLine.VirtualPorts = CalculateVirtualPorts(partyLine);
            returnPartyLine.GetVolume = 0;

            return returnPartyLine;
        }

        /// <summary>
        /// Null input gives null in both outputs rather than empty lists. The prefix test is
        /// case-sensitive, so "virtual_port1" stays an intercom.
        /// </summary>
        private static List<string>? CalculateIntercoms(Party party)
        {
            var intercoms = party.Intercoms;
            if (intercoms == null)
            {
                return null;
            }

            return intercoms.Where(x => !x.StartsWith("Virtual_Port")).ToList();
        }

        private static List<string>? CalculateVirtualPorts(Party party)
        {
            var intercoms = party.Intercoms;
            if (intercoms == null)
            {
                return null;
            }

            // This is the complement of CalculateIntercoms, so each entry lands in exactly one
            // list; for example, ["Virtual_Port_2", "Desk"] gives VirtualPorts ["Virtual_Port_2"]
            // and Intercoms ["Desk"].
            return intercoms.Where(x => x.StartsWith("Virtual_Port")).ToList();
        }
    }
}
