/*
 * Converts old user groups into shared UserGroup objects, choosing between a standard profile and
 * one of nine fixed system profiles. Convert checks the IsSystemGroup flag, and system groups are
 * then dispatched by exact ID to a builder that sets a hard-coded mix of twelve permission flags
 * and the IsAdmin and IsSuper roles. Every builder copies the ID and name and marks the group
 * manual. Each one carries over the Scenes and Users lists, with null becoming empty, and leaves
 * the other six membership lists empty, so scenes and users are the only memberships transferred.
 * An unrecognised system group ID throws.
 */
using System;
using System.Collections.Generic;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade
{
    public static class UsergroupConverter
    {
        public static UserGroup Convert(Dtos.UserGroup userGroup)
        {
            // A null IsSystemGroup is treated like false, so groups lacking the flag get the
            // standard profile.
            if (userGroup.IsSystemGroup.HasValue && userGroup.IsSystemGroup.Value)
            {
                // Only a flag that is explicitly true reaches the system switch; for example,
                // IsSystemGroup true with ID "manageifb" yields the IFB admin profile.
                return ConvertSystemUserGroup(userGroup);
            }
            else
            {
                return ConvertStandardUserGroup(userGroup);
            }
        }

        /// <summary>
        /// Standard groups get all twelve add, delete and edit flags for groups, IFBs, party lines
        /// and virtual ports, but neither the admin nor the super role.
        /// </summary>
        private static UserGroup ConvertStandardUserGroup(Dtos.UserGroup userGroup)
        {
            // Built from scratch: none of the old group's permission data is read, only its ID,
            // Name, Scenes and Users.
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            returnUserGroup.CanEditVirtualPorts = true;
            // These are non-null empty lists, so membership of groups, IFBs, intercoms, nodes,
            // party lines and zones starts empty after conversion.
            returnUserGroup.Groups = new List<string>();
            // ID and Name are copied unchanged; for system groups the ID is the same string the
            // switch matched.
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            // Scenes and users are the only memberships carried across, and a null list in the old
            // record becomes an empty one.
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();
            return returnUserGroup;
        }

        /// <summary>
        /// Dispatch is an exact, case-sensitive switch on the ID: "admins" matches but "Admins"
        /// does not.
        /// </summary>
        private static UserGroup ConvertSystemUserGroup(Dtos.UserGroup userGroup)
        {
            switch (userGroup.ID)
            {
                case "admins":
                    // For example, an old group with ID "admins", Users ["u1"] and Scenes null
                    // becomes an admin-role group with every flag set, Users ["u1"] and Scenes [].
                    return ConvertAdminsGroup(userGroup);

                case "useradmins":
                    return ConvertUserAdminsGroup(userGroup);

                case "sceneadmins":
                    return ConvertSceneAdminsGroup(userGroup);

                case "zoneadmins":
                    return ConvertZoneAdminsGroup(userGroup);

                case "managegroup":
                    return ConvertGroupAdminsGroup(userGroup);

                case "manageifb":
                    return ConvertIfbAdminsGroup(userGroup);

                case "managepartyline":
                    return ConvertPartyLineAdminsGroup(userGroup);

                case "managedevice":
                    // "managedevice", "zoneadmins" and "managesources" go to three builders that
                    // produce identical flags and roles.
                    return ConvertDevicesGroup(userGroup);

                case "managesources":
                    return ConvertSourcesGroup(userGroup);

                default:
                    // Any other ID, a null one included, throws out of Convert, so that group's
                    // conversion stops instead of falling back to the standard profile.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Party-line admins: only the three party-line flags are true, while group, IFB and
        /// virtual-port rights and both roles are off.
        /// </summary>
        private static UserGroup ConvertPartyLineAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = false;
            returnUserGroup.CanAddIfbs = false;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = false;
            returnUserGroup.CanDeleteIfbs = false;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = false;
            returnUserGroup.CanEditIfbs = false;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = false;
            returnUserGroup.CanDeleteVirtualPorts = false;
            returnUserGroup.CanEditVirtualPorts = false;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = false;
            // Every builder marks the result manual, whatever the old record held in IsManual.
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// IFB admins follow the party-line pattern with the IFB flags in its place: add, delete
        /// and edit IFBs only.
        /// </summary>
        private static UserGroup ConvertIfbAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = false;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = false;
            returnUserGroup.CanDeleteGroups = false;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = false;
            returnUserGroup.CanEditGroups = false;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = false;
            returnUserGroup.CanAddVirtualPorts = false;
            returnUserGroup.CanDeleteVirtualPorts = false;
            returnUserGroup.CanEditVirtualPorts = false;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// Group admins (ID "managegroup") get only the three group flags, the same single-resource
        /// pattern as the IFB and party-line builders.
        /// </summary>
        private static UserGroup ConvertGroupAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = false;
            returnUserGroup.CanAddPartylines = false;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = false;
            returnUserGroup.CanDeletePartylines = false;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = false;
            returnUserGroup.CanEditPartylines = false;
            returnUserGroup.CanAddVirtualPorts = false;
            returnUserGroup.CanDeleteVirtualPorts = false;
            returnUserGroup.CanEditVirtualPorts = false;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            // Neither role is set here, so this profile's rights rest only on the three group
            // flags.
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// Device managers get every one of the twelve flags plus the super role but not the admin
        /// role. In flags and roles the result is identical to ConvertZoneAdminsGroup and
        /// ConvertSourcesGroup.
        /// </summary>
        private static UserGroup ConvertDevicesGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            returnUserGroup.CanEditVirtualPorts = true;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            // IsSuper without IsAdmin sets this profile apart from the admins and useradmins
            // profiles, which set the opposite pair.
            returnUserGroup.IsSuper = true;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// Zone admins get the same flags and roles as device and source managers: all twelve
        /// permissions and IsSuper.
        /// </summary>
        private static UserGroup ConvertZoneAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            // Virtual-port rights appear only in the profiles that grant all twelve flags. The
            // party-line, IFB, group and scene profiles leave them false.
            returnUserGroup.CanEditVirtualPorts = true;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = true;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// Scene admins are the one profile with all twelve flags and both roles false. Besides ID
        /// and name, only the Scenes and Users lists carry content from the old group.
        /// </summary>
        private static UserGroup ConvertSceneAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = false;
            returnUserGroup.CanAddIfbs = false;
            returnUserGroup.CanAddPartylines = false;
            returnUserGroup.CanDeleteGroups = false;
            returnUserGroup.CanDeleteIfbs = false;
            returnUserGroup.CanDeletePartylines = false;
            returnUserGroup.CanEditGroups = false;
            returnUserGroup.CanEditIfbs = false;
            returnUserGroup.CanEditPartylines = false;
            returnUserGroup.CanAddVirtualPorts = false;
            returnUserGroup.CanDeleteVirtualPorts = false;
            returnUserGroup.CanEditVirtualPorts = false;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// User admins receive all twelve flags and the admin role but not super, matching
        /// ConvertAdminsGroup flag for flag.
        /// </summary>
        private static UserGroup ConvertUserAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            returnUserGroup.CanEditVirtualPorts = true;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            // The twelve flags alone don't tell this profile apart from the standard one, so
            // IsAdmin is what distinguishes it.
            returnUserGroup.IsAdmin = true;
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// Source managers get all twelve flags with IsSuper, the same result as the device and
        /// zone profiles apart from ID and name.
        /// </summary>
        private static UserGroup ConvertSourcesGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            returnUserGroup.CanEditVirtualPorts = true;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = false;
            returnUserGroup.IsSuper = true;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }

        /// <summary>
        /// The "admins" group gets all twelve flags and IsAdmin, with IsSuper left false.
        /// </summary>
        private static UserGroup ConvertAdminsGroup(Dtos.UserGroup userGroup)
        {
            var returnUserGroup = new UserGroup();
            returnUserGroup.CanAddGroups = true;
            returnUserGroup.CanAddIfbs = true;
            returnUserGroup.CanAddPartylines = true;
            returnUserGroup.CanDeleteGroups = true;
            returnUserGroup.CanDeleteIfbs = true;
            returnUserGroup.CanDeletePartylines = true;
            returnUserGroup.CanEditGroups = true;
            returnUserGroup.CanEditIfbs = true;
            returnUserGroup.CanEditPartylines = true;
            returnUserGroup.CanAddVirtualPorts = true;
            returnUserGroup.CanDeleteVirtualPorts = true;
            returnUserGroup.CanEditVirtualPorts = true;
            returnUserGroup.Groups = new List<string>();
            returnUserGroup.Id = userGroup.ID;
            returnUserGroup.IsAdmin = true;
            // No builder here sets both roles. The admins and useradmins profiles take the admin
            // role, while managedevice, zoneadmins and managesources take the super role.
            returnUserGroup.IsSuper = false;
            returnUserGroup.IsManual = true;
            returnUserGroup.Name = userGroup.Name;
            returnUserGroup.Ifbs = new List<string>();
            returnUserGroup.Intercoms = new List<string>();
            returnUserGroup.Nodes = new List<string>();
            returnUserGroup.Partylines = new List<string>();
            returnUserGroup.Scenes = userGroup.Scenes ?? new List<string>();
            returnUserGroup.Users = userGroup.Users ?? new List<string>();
            returnUserGroup.Zones = new List<string>();

            return returnUserGroup;
        }
    }
}
