/*
 * Converts an older database, read from disk by OldDataReader, into a new Data object by running a
 * fixed sequence of import steps that each append converted records to the new collections. Later
 * steps look up what earlier steps produced. Ports and zone users are kept only if their intercom,
 * node or user already exists, and the intercom flags compare against intercoms that are already
 * imported. The old records are read and, for sources and destinations, modified in place. Helper
 * predicates such as AreScenesEqual and CorrectNodeId are public so converters can resolve node
 * and scene references against the partly built database.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;
using OldDto = Infinity.Server.DataUpgrade.Dtos;

namespace Infinity.Server.DataUpgrade
{
    /// <summary>
    /// Holds no state; every member is static, and the Data instance being built is passed from
    /// step to step.
    /// </summary>
    public class DataMigrator
    {
        /// <summary>
        /// Returns null when the reader yields no old database, so callers must check for null
        /// before using the result.
        /// </summary>
        public static Data Migrate2x2Database(bool isLinux)
        {
            var filePaths = new FilePaths(isLinux);
            // The reader is given three locations (primary, temporary and backup), and the
            // migration proceeds only if it returns a database.
            var oldDatabase = OldDataReader.InitialiseDatabase(filePaths.PrimaryDatabasePath, filePaths.TempDatabasePath, filePaths.BackupDatabasePath);
            if (oldDatabase != null)
            {
                return MigrateDatabase(oldDatabase);
            }

            return null;
        }

        /// <summary>
        /// The call order is significant: intercoms and nodes come before ports because port import
        /// filters on existing intercom or node ids; the intercom flags follow each import; fixed
        /// functions need ports, intercoms and nodes; users precede the Users group and the zones,
        /// whose user members are checked against imported users.
        /// </summary>
        private static Data MigrateDatabase(OldDto.Database oldDatabase)
        {
            // The new database starts flagged as migrating and not yet ingested.
            var newDatabase = new Data()
            {
                IsIngestComplete = false,
                IsMigrating = true,
            };
            newDatabase.EnsureAllZone();

            // Old users named "admin" are skipped later, so this call supplies the admin account
            // instead.
            newDatabase.EnsureAdminUserAndGroup("admin", "admin");

            ImportScenes(oldDatabase, newDatabase);
            ImportExpansions(oldDatabase, newDatabase);
            ImportIntercoms(oldDatabase, newDatabase);
            // Must run after ImportIntercoms, since it appends to intercoms already in the new
            // database.
            AttachExpansionsToIntercoms(oldDatabase, newDatabase);
            ImportNodes(oldDatabase, newDatabase);

            ImportSources(oldDatabase, newDatabase);
            SetSourceIntercomFlag(newDatabase);
            ImportDestinations(oldDatabase, newDatabase);
            SetDestinationIntercomFlag(newDatabase);

            ImportGpiPorts(oldDatabase, newDatabase);
            SetGpiPortIntercomFlag(newDatabase);
            ImportGpoPorts(oldDatabase, newDatabase);
            SetGpoPortIntercomFlag(newDatabase);



            ImportGpiFixedFunctions(oldDatabase, newDatabase);
            ImportGpoFixedFunctions(oldDatabase, newDatabase);
            ImportGpiFunctions(oldDatabase, newDatabase);
            ImportGpoFunctions(oldDatabase, newDatabase);

            ImportVirtualPorts(oldDatabase, newDatabase);
            ImportGroups(oldDatabase, newDatabase);
            ImportPartyLines(oldDatabase, newDatabase);
            ImportIfbs(oldDatabase, newDatabase);
            ImportKeys(oldDatabase, newDatabase);

            ImportUsers(oldDatabase, newDatabase);
            GenerateBasicUserGroup(newDatabase);
            PutAllUsersIntoUserGroup(newDatabase);

            ImportZones(oldDatabase, newDatabase);

            return newDatabase;
        }

        /// <summary>
        /// Appends one non-admin, non-super group named "Users" with every add, edit and delete
        /// permission false and a fresh generated id.
        /// </summary>
        private static void GenerateBasicUserGroup(Data newDatabase)
        {
            var group = newDatabase.UserGroups;
            var newGroup = new UserGroup()
            {
                CanAddGroups = false,
                CanAddIfbs = false,
                CanAddPartylines = false,
                CanAddVirtualPorts = false,
                CanDeleteGroups = false,
                CanDeleteIfbs = false,
                CanDeletePartylines = false,
                CanDeleteVirtualPorts = false,
                CanEditGroups = false,
                CanEditPartylines = false,
                CanEditIfbs = false,
                CanEditVirtualPorts = false,

                Id = Data.GenerateId(),
                Name = "Users",
                IsManual = false,
                IsAdmin = false,
                IsSuper = false
            };

            group.Add(newGroup);
        }

        /// <summary>
        /// Uses the first group named "users" in any letter case and adds the id of every user
        /// except those with an empty name or the name "admin". If no such group exists, nothing
        /// happens.
        /// </summary>
        private static void PutAllUsersIntoUserGroup(Data newDatabase)
        {
            var found = newDatabase.UserGroups.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.Equals("users", StringComparison.CurrentCultureIgnoreCase));
            if (found != null)
            {
                var userIds = newDatabase.Users.Where(x => !string.IsNullOrEmpty(x.Username) && !x.Username.Equals("admin", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Id) ?? Array.Empty<string>();
                found.Users.AddRange(userIds);
            }
        }

        /// <summary>
        /// Skips zones with an empty name or named "all" in any case. Each remaining zone keeps its
        /// old ID, and its member lists are flattened into one Members list tagged with command
        /// strings.
        /// </summary>
        private static void ImportZones(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.Zones?.Where(x => !string.IsNullOrEmpty(x.Name) && !x.Name.Equals("all", StringComparison.CurrentCultureIgnoreCase)).ToList().ForEach(zone =>
            {
                var newZone = new Shared.Dtos.Zone()
                {
                    Name = zone.Name,
                    BindsRenderers = false,
                    Id = zone.ID,
                    IsManual = false
                };

                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Destination, zone.Destinations));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.ExpansionPanel, zone.Expansions));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.GpiPort, zone.GPIs));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.GpoPort, zone.GPOs));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Group, zone.Groups));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Ifb, zone.IFBs));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Intercom, zone.Intercoms));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Node, zone.Nodes));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.PartyLine, zone.PartyLines));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Scene, zone.Scenes));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Source, zone.Sources));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.VirtualPort, zone.VirtualPorts));
                newZone.Members.AddRange(ConvertToZoneMembers(CommandStrings.Zone, zone.Zones));
                // A user becomes a zone member only if the entry is of type "USER" with permission
                // "1" and the id exists among already imported users, which is why zones are
                // imported after users.
                zone.Users?.ForEach(user =>
                {
                    if (user.MemberType == "USER" && user.Permission == "1" && newDatabase.Users.GetUser(user.ID) != null)
                    {
                        newZone.Members.Add(new Shared.Dtos.ZoneMember()
                        {
                            CommandString = CommandStrings.User,
                            MemberId = user.ID
                        });
                    }
                });

                newDatabase.Zones.Add(newZone);
            });
        }

        /// <summary>
        /// Maps both null and "" to null and returns any other string unchanged, so "" becomes null
        /// and "A" stays "A"; used to normalise old scene values.
        /// </summary>
        public static string Nullify(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// A null member list yields an empty list, so the AddRange calls in ImportZones need no
        /// null checks.
        /// </summary>
        private static List<Shared.Dtos.ZoneMember> ConvertToZoneMembers(CommandStrings commandString, List<string> members)
        {
            return (members ?? new()).Select(x => new Shared.Dtos.ZoneMember()
            {
                CommandString = commandString,
                MemberId = x,
            }).ToList();
        }

        /// <summary>
        /// Listen keys are converted before talk keys, and only those whose AssignmentType is
        /// exactly "GPI" (case-sensitive). A converter returning null drops that key.
        /// </summary>
        private static void ImportGpiFunctions(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.GPIOListenKeys?.Where(x => x.AssignmentType == "GPI").ToList().ForEach(x =>
            {
                var result = GpiFunctionConverter.ConvertListenKey(x, oldDatabase, newDatabase);
                if (result != null)
                {
                    newDatabase.GpiFunctions.Add(result);
                }
            });

            oldDatabase.GPIOTalkKeys?.Where(x => x.AssignmentType == "GPI").ToList().ForEach(x =>
            {
                var result = GpiFunctionConverter.ConvertTalkKey(x, oldDatabase, newDatabase);
                if (result != null)
                {
                    newDatabase.GpiFunctions.Add(result);
                }
            });
        }

        /// <summary>
        /// Same as ImportGpiFunctions but for keys whose AssignmentType is exactly "GPO", using the
        /// GPO converter and collection.
        /// </summary>
        private static void ImportGpoFunctions(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.GPIOListenKeys?.Where(x => x.AssignmentType == "GPO").ToList().ForEach(x =>
            {
                var result = GpoFunctionConverter.ConvertListenKey(x, oldDatabase, newDatabase);
                if (result != null)
                {
                    newDatabase.GpoFunctions.Add(result);
                }
            });

            oldDatabase.GPIOTalkKeys?.Where(x => x.AssignmentType == "GPO").ToList().ForEach(x =>
            {
                var result = GpoFunctionConverter.ConvertTalkKey(x, oldDatabase, newDatabase);
                if (result != null)
                {
                    newDatabase.GpoFunctions.Add(result);
                }
            });
        }



        /// <summary>
        /// Matches on id alone, ignoring scene.
        /// </summary>
        public static bool IsIntercom(string id, Data newDatabase)
        {
            return newDatabase.Intercoms.Any(x => x.Id == id);
        }

        /// <summary>
        /// Resolves a reference that may be an id or a name. It checks intercom ids, node ids,
        /// intercom names and then node names, and returns an id. For example, "Desk" naming an
        /// intercom with id "7" returns "7". It returns null when nothing matches or the input is
        /// empty.
        /// </summary>
        public static string CorrectNodeId(string nodeId, Data newDatabase)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return null;
            }

            var found = newDatabase.Intercoms.FirstOrDefault(x => x.Id == nodeId);
            if (found != null)
            {
                return nodeId;
            }

            var foundNode = newDatabase.Nodes.FirstOrDefault(x => x.Id == nodeId);
            if (foundNode != null)
            {
                return nodeId;
            }

            found = newDatabase.Intercoms.FirstOrDefault(x => x.Name == nodeId);
            if (found != null)
            {
                return found.Id;
            }

            foundNode = newDatabase.Nodes.FirstOrDefault(x => x.Name == nodeId);
            if (foundNode != null)
            {
                return foundNode.Id;
            }

            return null;
        }

        /// <summary>
        /// Treats null and "" as the same scene. Otherwise it requires exact, case-sensitive
        /// equality, so "" and null are equal but "A" and "a" are not.
        /// </summary>
        public static bool AreScenesEqual(string sceneId1, string sceneId2)
        {
            if (sceneId1 == sceneId2)
            {
                return true;
            }
            if (sceneId1 == "" && sceneId2 == null)
            {
                return true;
            }
            if (sceneId1 == null && sceneId2 == "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks ids only, with no name fallback and no scene check. Empty or null input is
        /// invalid.
        /// </summary>
        public static bool IsValidIntercomOrNode(string nodeId, Data newDatabase)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            var found = newDatabase.Intercoms.FirstOrDefault(x => x.Id == nodeId);
            if (found != null)
            {
                return true;
            }

            var foundNode = newDatabase.Nodes.FirstOrDefault(x => x.Id == nodeId);
            if (foundNode != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overwrites each port's IsIntercom: true only when an intercom has the port's Node as its
        /// id and a scene equal under AreScenesEqual.
        /// </summary>
        private static void SetGpoPortIntercomFlag(Data newDatabase)
        {
            newDatabase.GpoPorts.ForEach(x =>
            {
                x.IsIntercom = newDatabase.Intercoms.Any(y => y.Id == x.Node && AreScenesEqual(x.SceneId, y.SceneId));
            });
        }

        /// <summary>
        /// Same rule as the GPO version, applied to GPI ports.
        /// </summary>
        private static void SetGpiPortIntercomFlag(Data newDatabase)
        {
            newDatabase.GpiPorts.ForEach(x =>
            {
                x.IsIntercom = newDatabase.Intercoms.Any(y => y.Id == x.Node && AreScenesEqual(x.SceneId, y.SceneId));
            });
        }

        /// <summary>
        /// Same node-and-scene rule as for ports, applied to destinations.
        /// </summary>
        private static void SetDestinationIntercomFlag(Data newDatabase)
        {
            newDatabase.Destinations.ForEach(x =>
            {
                x.IsIntercom = newDatabase.Intercoms.Any(y => y.Id == x.Node && AreScenesEqual(x.SceneId, y.SceneId));
            });
        }

        /// <summary>
        /// Same node-and-scene rule, applied to sources.
        /// </summary>
        private static void SetSourceIntercomFlag(Data newDatabase)
        {
            newDatabase.Sources.ForEach(x =>
            {
                x.IsIntercom = newDatabase.Intercoms.Any(y => y.Id == x.Node && AreScenesEqual(x.SceneId, y.SceneId));
            });
        }

        private static void ImportScenes(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Drops a scene named "all" in any case. A scene with a null name still passes because
            // null is not equal to "all".
            oldDatabase.Scenes?.Where(x => x.Name?.ToLower() != "all").ToList().ForEach(x =>
            {
                newDatabase.Scenes.Add(SceneConverter.Convert(x));
            });
        }

        private static void ImportKeys(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Keys without an intercom are not migrated.
            oldDatabase.Keys?.Where(x => !string.IsNullOrEmpty(x.Intercom)).ToList().ForEach(x =>
            {
                newDatabase.Keys.Add(KeysConverter.Convert(x));
            });
        }

        private static void ImportVirtualPorts(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.VirtualPorts?.ForEach(x =>
            {
                newDatabase.VirtualPorts.Add(VirtualPortConverter.Convert(x, newDatabase));
            });
        }

        private static void ImportIfbs(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.IFBs?.ForEach(x =>
            {
                newDatabase.Ifbs.Add(IfbConverter.Convert(x));
            });
        }

        private static void ImportPartyLines(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.PartyLines?.ForEach(x =>
            {
                newDatabase.PartyLines.Add(PartyLineConverter.Convert(x));
            });
        }

        private static void ImportGroups(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.Groups?.ForEach(x =>
            {
                newDatabase.Groups.Add(GroupConverter.Convert(x));
            });
        }


        /// <summary>
        /// Skips users with an empty username and any user named "admin" in any case, leaving the
        /// admin account to EnsureAdminUserAndGroup.
        /// </summary>
        private static void ImportUsers(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.Users?.Where(x => !string.IsNullOrEmpty(x.Username) && !x.Username.Equals("admin", StringComparison.CurrentCultureIgnoreCase)).ToList().ForEach(x =>
            {
                newDatabase.Users.Add(UserConverter.Convert(x));
            });
        }

        private static void ImportSources(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Copies Node into NodeID on the old records themselves before conversion, so a
            // non-empty Node wins. Entries with an empty Node keep their existing NodeID.
            foreach (var item in oldDatabase.Sources ?? new())
            {
                if (!string.IsNullOrEmpty(item.Node))
                {
                    item.NodeID = item.Node;
                }
            }
            oldDatabase.Sources?.ForEach(x =>
            {
                newDatabase.Sources.Add(SourceConverter.Convert(x));
            });
        }

        private static void ImportDestinations(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Same Node-to-NodeID overwrite as for sources, done on the old destination records
            // before conversion.
            foreach (var item in oldDatabase.Destinations ?? new())
            {
                if (!string.IsNullOrEmpty(item.Node))
                {
                    item.NodeID = item.Node;
                }
            }
            oldDatabase.Destinations?.ForEach(x =>
            {
                newDatabase.Destinations.Add(DestinationConverter.Convert(x));
            });
        }

        /// <summary>
        /// Finds the new intercom with the same ID and an equal scene and appends the old expansion
        /// list. Every matching old record appends, so an ID and scene repeated in several old
        /// records, including type "3" ones, contributes all their lists. Without a match, nothing
        /// is attached.
        /// </summary>
        private static void AttachExpansionsToIntercoms(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.Intercoms?.Where(x => x.Expansions != null && x.Expansions.Count > 0).ToList().ForEach(oldIntercom =>
            {
                var foundNewIntercom = newDatabase.Intercoms.FirstOrDefault(newIntercom => newIntercom.Id == oldIntercom.ID && AreScenesEqual(newIntercom.SceneId, oldIntercom.Scene));
                foundNewIntercom?.ExpansionPanels.AddRange(oldIntercom.Expansions);
            });
        }

        /// <summary>
        /// Entries of type "3" are excluded. Duplicates sharing ID and Scene collapse to the last
        /// one in source order.
        /// </summary>
        private static void ImportIntercoms(OldDto.Database oldDatabase, Data newDatabase)
        {
            // first import regular intercoms
            oldDatabase.Intercoms?.Where(x => x.Type != "3").GroupBy(x => new { x.ID, x.Scene }).Select(g => g.Last()).ToList().ForEach(x =>
            {
                newDatabase.Intercoms.Add(IntercomConverter.Convert(x));
            });

            // then import any nodes that are link-16 as intercoms
            oldDatabase.Nodes?.Where(x => x.IsIntercom.HasValue && x.IsIntercom.Value == true && !string.IsNullOrEmpty(x.ProductModel) && x.ProductModel.Contains("LINK-16")).GroupBy(x => new { x.ID, x.Scene }).Select(g => g.Last()).ToList().ForEach(x =>
            {
                newDatabase.Intercoms.Add(IntercomConverter.Convert(x));
            });
        }

        private static void ImportExpansions(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Only expansions with no scene are imported; for a repeated ID, the last record wins.
            oldDatabase.Expansions?.Where(x => string.IsNullOrEmpty(x.Scene)).GroupBy(x => x.ID).Select(g => g.Last()).ToList().ForEach(x =>
            {
                newDatabase.ExpansionPanels.Add(ExpansionConverter.Convert(x));
            });
        }

        private static void ImportNodes(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Only scene-less nodes not flagged as intercoms (a missing flag counts as false) are
            // imported, last record per ID. Nodes flagged as intercoms without "LINK-16" in their
            // model are imported by neither this step nor ImportIntercoms.
            oldDatabase.Nodes?.Where(x => string.IsNullOrEmpty(x.Scene) && !x.IsIntercom.GetValueOrDefault()).GroupBy(x => x.ID).Select(g => g.Last()).ToList().ForEach(x =>
            {
                newDatabase.Nodes.Add(NodeConverter.Convert(x));
            });
        }

        private static void ImportGpiPorts(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Ports whose NodeID is not the id of an already imported intercom or node are
            // dropped.
            oldDatabase.GPIPorts?.Where(x => IsValidIntercomOrNode(x.NodeID, newDatabase)).ToList().ForEach(x =>
            {
                newDatabase.GpiPorts.Add(GpiPortConverter.Convert(x, newDatabase));
            });
        }

        private static void ImportGpoPorts(OldDto.Database oldDatabase, Data newDatabase)
        {
            oldDatabase.GPOPorts?.Where(x => IsValidIntercomOrNode(x.NodeID, newDatabase)).ToList().ForEach(x =>
            {
                newDatabase.GpoPorts.Add(GpoPortConverter.Convert(x, newDatabase));
            });
        }

        private static void ImportGpiFixedFunctions(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Only entries whose Index parses as an integer are migrated. Each adds a fixed
            // function, and an entry with an AssignmentID also adds a GPI function.
            oldDatabase.GPIFunctionKeys?.Where(x => int.TryParse(x.Index, out var port)).ToList().ForEach(x =>
            {
                newDatabase.GpiFixedFunctions.Add(GpiFixedFunctionConverter.Convert(x));

                if (!string.IsNullOrEmpty(x.AssignmentID))
                {
                    // verify gpi port exists
                    var port = newDatabase.GpiPorts.GetGpiPort(x.AssignmentID, Nullify(x.Scene));

                    // need to find IP address of node or intercom
                    var intercom = newDatabase.Intercoms.FirstOrDefault(i => i.Id == x.Intercom && i.SceneId == Nullify(x.Scene));
                    // When no intercom matches by id and normalised scene, the IP address comes
                    // from a node with that id, ignoring scene. If neither exists, the address is
                    // null.
                    var isIntercom = intercom != null;
                    var ipAddress = isIntercom ? intercom.IpAddress : newDatabase.Nodes.FirstOrDefault(i => i.Id == x.Intercom)?.IpAddress;

                    // Pin is stored one higher than the old value, but the Trigger path uses the
                    // raw pin. With address "ip", Index "3" and Pin "0", Pin becomes 1 and Trigger
                    // "ip/3/0". A null address leaves "/3/0".
                    newDatabase.GpiFunctions.Add(new GpiFunction
                    {
                        Node = x.Intercom,
                        Id = x.ID,
                        Index = x.Function,
                        IntercomId = x.Intercom,
                        Name = x.Name,
                        Pin = PrimativeTypeConverter.StringToInt(x.Pin) + 1,
                        Port = PrimativeTypeConverter.StringToInt(x.Index),
                        IsAssignedtoListen = true,
                        IsIntercom = isIntercom,
                        Out = x.Function,
                        SceneId = Nullify(x.Scene),
                        Trigger = $"{ipAddress}/{x.Index}/{x.Pin}",
                        OutActiveValue = 1,
                        OutInactiveValue = 0,
                        Mode = "normal"
                    });
                }
            });
        }

        private static void ImportGpoFixedFunctions(OldDto.Database oldDatabase, Data newDatabase)
        {
            // Mirrors ImportGpiFixedFunctions: entries with an integer Index add a fixed function,
            // and those with an AssignmentID also add a GPO function.
            oldDatabase.GPOFunctionKeys?.Where(x => int.TryParse(x.Index, out var port)).ToList().ForEach(x =>
            {
                newDatabase.GpoFixedFunctions.Add(GpoFixedFunctionConverter.Convert(x));

                if (!string.IsNullOrEmpty(x.AssignmentID))
                {
                    // verify gpo port exists
                    var port = newDatabase.GpoPorts.GetGpoPort(x.AssignmentID, Nullify(x.Scene));

                    // need to find IP address of node or intercom
                    var intercom = newDatabase.Intercoms.FirstOrDefault(i => i.Id == x.Intercom && i.SceneId == Nullify(x.Scene));
                    // The address lookup follows the same rule as the GPI version: a scene-matched
                    // intercom first, then a node with the same id.
                    var isIntercom = intercom != null;
                    var ipAddress = isIntercom ? intercom.IpAddress : newDatabase.Nodes.FirstOrDefault(i => i.Id == x.Intercom)?.IpAddress;

                    // The roles are swapped compared with the GPI function: Out holds the
                    // "address/index/pin" path with the raw pin, and Trigger holds the old
                    // Function. Pin is still raised by one.
                    newDatabase.GpoFunctions.Add(new GpoFunction
                    {
                        Node = x.Intercom,
                        Id = x.ID,
                        Index = x.Function,
                        IntercomId = x.Intercom,
                        Name = x.Name,
                        Pin = PrimativeTypeConverter.StringToInt(x.Pin) + 1,
                        Port = PrimativeTypeConverter.StringToInt(x.Index),
                        IsAssignedtoListen = true,
                        IsIntercom = isIntercom,
                        Out = $"{ipAddress}/{x.Index}/{x.Pin}",
                        SceneId = Nullify(x.Scene),
                        Trigger = x.Function,
                        OutActiveValue = 1,
                        OutInactiveValue = 0,
                        Mode = "normal"
                    });
                }
            });
        }
    }
}
