/*
 * Holds a site's configuration and device state as one object graph of typed lists plus flags and
 * settings, and offers lookups across those lists. Device lookups search intercoms, expansion
 * panels and nodes in turn and return the first hit. Command-string lookups switch on a
 * CommandStrings value to pick one list, and scene-aware kinds are also filtered by scene id.
 * Reflection over the public properties drives bulk clearing and finding a collection by command
 * string; the property array is cached once in the constructor. EnsureAdminUserAndGroup and
 * EnsureAllZone check the existing entries and then repair the required defaults in place.
 */
using Infinity.Shared.Tools;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Infinity.Shared.Dtos
{
    public class Data
    {
        public bool EnableRendererAdverts { get; set; }
        public bool ShowExcludedDevices { get; set; } = false;


        public bool IsConfigRequired { get; set; } = false;
        /// <summary>
        /// Unlike the other flags this defaults to true, so it stays true when a deserialized
        /// payload omits it.
        /// </summary>
        public bool UseBackupRenderers { get; set; } = true;
        public bool UseBeltpacksAsRenderers { get; set; }
        public bool IsIngestComplete { get; set; }
        public bool IsMigrating { get; set; }
        public bool IsInitialDataComplete { get; set; }

        public string SiteId { get; set; }
        public string DashboardIp { get; set; }
        public Version MinimumFirmwareVersion { get; set; }
        public string ManagePrefix { get; set; }
        public int? MinRendererChannelNumber { get; set; }
        public int? MaxRendererChannelNumber { get; set; }

        /// <summary>
        /// Every list starts as an empty instance, so a freshly constructed object can be
        /// enumerated without null checks; a setter or deserializer can still assign null, which
        /// the ?. lookups below tolerate.
        /// </summary>
        public IntercomList Intercoms { get; set; } = new IntercomList();
        public SapSourceList SapSources { get; set; } = new SapSourceList();
        public SourceList Sources { get; set; } = new SourceList();
        public DestinationList Destinations { get; set; } = new DestinationList();
        public NodeList Nodes { get; set; } = new NodeList();
        public ExpansionPanelList ExpansionPanels { get; set; } = new ExpansionPanelList();
        public GroupList Groups { get; set; } = new GroupList();
        public RendererList Renderers { get; set; } = new RendererList();
        public IfbList Ifbs { get; set; } = new IfbList();
        public VirtualPortList VirtualPorts { get; set; } = new VirtualPortList();
        public PartyLineList PartyLines { get; set; } = new PartyLineList();
        public IntercomKeyList Keys { get; set; } = new IntercomKeyList();

        public GpiFunctionList GpiFunctions { get; set; } = new GpiFunctionList();
        public GpoFunctionList GpoFunctions { get; set; } = new GpoFunctionList();
        public GpiPortList GpiPorts { get; set; } = new GpiPortList();
        public GpoPortList GpoPorts { get; set; } = new GpoPortList();
        public GpiFixedFunctionList GpiFixedFunctions { get; set; } = new GpiFixedFunctionList();
        public GpoFixedFunctionList GpoFixedFunctions { get; set; } = new GpoFixedFunctionList();

        public ZoneList Zones { get; set; } = new ZoneList();
        public SceneList Scenes { get; set; } = new SceneList();

        public FirmwareList Firmwares { get; set; } = new FirmwareList();
        public UserList Users { get; set; } = new UserList();
        public UserGroupList UserGroups { get; set; } = new UserGroupList();
        public ManualAdvertList ManualAdverts { get; set; } = new ManualAdvertList();
        public WebLinkList WebLinks { get; set; } = new WebLinkList();
        public DockerServerList DockerServers { get; set; } = new DockerServerList();

        public CustomColourList CustomColours { get; set; } = new CustomColourList();

        /// <summary>
        /// Excluded from JSON because it is reflection metadata, not data; it is filled by the
        /// constructor and read by GetCollectionByCommandString.
        /// </summary>
        [JsonIgnore]
        public PropertyInfo[] TypeProperties { get; private set; }

        /// <summary>
        /// Searches intercoms, then expansion panels, then nodes, returning the first object whose
        /// Id matches exactly; for intercoms only base objects (SceneId null or empty) qualify, so
        /// scene copies of an intercom are never returned.
        /// </summary>
        public IDevice GetDeviceByIdScene(string id, string scene = null)
        {
            // Any exception while searching is logged and turned into null, so a caller sees the
            // same result for "not found" and "failed".
            try
            {
                // Test for a matching Intercom
                var result = Intercoms.ToArray().FirstOrDefault(x => x.Id == id && string.IsNullOrEmpty(x.SceneId));
                if (result != null)
                {
                    return result;
                }

                // Test for a matching Expansion Panel
                var result2 = ExpansionPanels.ToArray().Where(x => x.Id == id).FirstOrDefault();
                if (result2 != null)
                {
                    return result2;
                }

                // Test for a matching Node
                var result3 = Nodes.ToArray().Where(x => x.Id == id).FirstOrDefault();
                if (result3 != null)
                {
                    return result3;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Failed attempting to find a device by Id {id}: {message}", id, ex.Message);
                return null;
            }
        }

        public IDevice GetDeviceByIp(IPAddress ip)
        {
            return GetDeviceByIp(ip.ToString());
        }

        /// <summary>
        /// Same search order and base-intercom rule as GetDeviceByIdScene, matching on IpAddress
        /// with case-sensitive string equality.
        /// </summary>
        public IDevice GetDeviceByIp(string ip)
        {
            try
            {
                // Test for a matching Intercom
                var result = Intercoms.ToArray().FirstOrDefault(x => x.IpAddress == ip && string.IsNullOrEmpty(x.SceneId));
                if (result != null)
                {
                    return result;
                }

                // Test for a matching Expansion Panel
                var result2 = ExpansionPanels.ToArray().Where(x => x.IpAddress == ip).FirstOrDefault();
                if (result2 != null)
                {
                    return result2;
                }

                // Test for a matching Node
                var result3 = Nodes.ToArray().Where(x => x.IpAddress == ip).FirstOrDefault();
                if (result3 != null)
                {
                    return result3;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Failed attempting to find a device by IP {ip}: {message}", ip, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Scene-aware kinds compare SceneId == sceneId with plain equality, so the default null
        /// sceneId matches only objects whose SceneId is null, not "". For example, an intercom
        /// with SceneId "" is found by GetDeviceByIdScene but not here when sceneId is null.
        /// </summary>
        public IDataObject GetObjectByCommandStringId(string objectId, CommandStrings commandString, string sceneId = null)
        {
            // A null or empty id skips the search and returns null.
            if (!string.IsNullOrEmpty(objectId))
            {
                switch (commandString)
                {
                    // Unknown, and any value without a case, falls through to the final return
                    // null.
                    case CommandStrings.Unknown:
                        break;
                    case CommandStrings.Scene:
                        return Scenes?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Intercom:
                        return Intercoms?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.ExpansionPanel:
                        return ExpansionPanels?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Node:
                        return Nodes?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Source:
                        return Sources?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.Destination:
                        return Destinations?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.GpiPort:
                        return GpiPorts?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.GpoPort:
                        return GpoPorts?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.GpiFunction:
                        return GpiFunctions?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.GpoFunction:
                        return GpoFunctions?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.Zone:
                        return Zones?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Group:
                        return Groups?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.Renderer:
                        return Renderers?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Ifb:
                        return Ifbs?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.PartyLine:
                        return PartyLines?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.VirtualPort:
                        return VirtualPorts?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.Key:
                        return Keys?.FirstOrDefault(x => x.Id == objectId && x.SceneId == sceneId);
                    case CommandStrings.GpiFixedFunction:
                        return GpiFixedFunctions?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.GpoFixedFunction:
                        return GpoFixedFunctions?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.User:
                        return Users?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.UserGroup:
                        return UserGroups?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.SapSource:
                        return SapSources?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.Firmware:
                        return Firmwares?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.ManualAdvert:
                        return ManualAdverts?.FirstOrDefault(x => x.Id == objectId);
                    case CommandStrings.WebLink:
                        return WebLinks?.FirstOrDefault(x => x.Id == objectId);
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Merges every scene-member list into one ISceneMember sequence, typed by the empty seed
        /// list so differently typed lists can be concatenated. It keeps only base objects (empty
        /// SceneId) that have a LastSceneAction and returns each action value once. Example: two
        /// groups with "S1" and an intercom with "S2" give ["S1","S2"] in first-seen order.
        /// </summary>
        public List<string> GetActiveSceneIds()
        {
            return new List<ISceneMember>()
                .Concat(Destinations)
                .Concat(GpiFunctions)
                .Concat(GpiPorts)
                .Concat(GpoFunctions)
                .Concat(GpoPorts)
                .Concat(Groups)
                .Concat(Ifbs)
                .Concat(PartyLines)
                .Concat(Intercoms)
                .Concat(Keys)
                .Concat(Sources)
                .Concat(VirtualPorts)
                .Where(x => string.IsNullOrEmpty(x.SceneId) && string.IsNullOrEmpty(x.LastSceneAction) == false)
                .Select(x => x.LastSceneAction)
                .Distinct()
                .ToList();
        }


        /// <summary>
        /// Resolves each active scene id through Scenes.GetScene, dropping ids that no longer have
        /// a scene, so the result can be shorter than GetActiveSceneIds.
        /// </summary>
        public SceneList GetActiveScenes()
        {
            var ids = GetActiveSceneIds();
            var result = new SceneList();
            foreach (var id in ids)
            {
                if (string.IsNullOrEmpty(id) == false)
                {
                    var scene = Scenes.GetScene(id);
                    if (scene != null)
                    {
                        result.Add(scene);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ensures an admin group, a super-user group and a standard group exist, each identified
        /// by its IsAdmin/IsSuper flags rather than by name. Descriptions are written only when
        /// null, so edited text survives repeated calls. Calling it again on already repaired data
        /// changes nothing except possibly renaming the standard group.
        /// </summary>
        public void EnsureAdminUserAndGroup(string adminUsername = "admin", string adminPassword = "admin")
        {
            // Admins
            var adminUserGroup = UserGroups.FirstOrDefault(x => x.IsAdmin);
            // A new admin group gets its member during creation, so the else branch is needed only
            // for an existing group.
            if (adminUserGroup == null)
            {
                GenerateNewAdminGroup(adminUsername, adminPassword);
                adminUserGroup = UserGroups.FirstOrDefault(x => x.IsAdmin);
            }
            else
            {
                // An existing admin group receives a generated user only if it has no members at
                // all.
                InstallNewAdminUser(adminUserGroup, adminUsername, adminPassword);
            }
            if (adminUserGroup != null)
            {
                if (adminUserGroup.Description == null)
                {
                    adminUserGroup.Description = "Access all areas, users in this group can do everything.";
                }
            }


            // Super Users
            var superUserGroup = UserGroups.FirstOrDefault(x => x.IsSuper);
            // Only the group is created here; no user is added to the super-user group.
            if (superUserGroup == null)
            {
                GenerateNewSuperUserGroup();
                superUserGroup = UserGroups.FirstOrDefault(x => x.IsSuper);
            }
            if (superUserGroup != null)
            {
                if (superUserGroup.Description == null)
                {
                    superUserGroup.Description = "Users in this group can access all objects but no admin features.";
                }
            }


            // Users
            var standardUserGroup = UserGroups.FirstOrDefault(x => x.IsAdmin == false && x.IsSuper == false);
            // The first group that is neither admin nor super counts as the standard group,
            // whatever its name.
            if (standardUserGroup == null)
            {
                GenerateNewUserGroup();
                standardUserGroup = UserGroups.FirstOrDefault(x => x.IsAdmin == false && x.IsSuper == false);
            }
            if (standardUserGroup != null)
            {
                // Forces the name to "User", so a group just generated as "Users" is renamed at
                // once on a fresh install.
                if (standardUserGroup.Name != "User")
                {
                    standardUserGroup.Name = "User";
                }
                if (standardUserGroup.Description == null)
                {
                    standardUserGroup.Description = "Standard user permissions with limited access.";
                }
            }
        }

        /// <summary>
        /// Creates the standard group with no members; the caller then renames it "User".
        /// </summary>
        private void GenerateNewUserGroup()
        {
            var UserGroup = new UserGroup()
            {
                IsAdmin = false,
                IsSuper = false,
                Name = "Users",
                Id = GenerateId(),
                IsManual = false
            };
            UserGroups.Add(UserGroup);
        }

        /// <summary>
        /// Adds a freshly generated user and puts that user's id in the group's Users list, which
        /// stores ids rather than user objects.
        /// </summary>
        private void InstallNewAdminUser(UserGroup adminUserGroup, string adminUsername = "admin", string adminPassword = "admin")
        {
            if (adminUserGroup != null && adminUserGroup.Users.Count == 0)
            {
                var user = GenerateUser(adminUsername, adminPassword);
                Users.Add(user);
                if (string.IsNullOrEmpty(user.Id) == false)
                {
                    adminUserGroup.Users.Add(user.Id);
                }
            }
        }

        /// <summary>
        /// Creates the admin group, then reuses an existing user with the given username if there
        /// is one, otherwise generates one; either way only the user's id is added to the group.
        /// </summary>
        private void GenerateNewAdminGroup(string adminUsername = "admin", string adminPassword = "admin")
        {
            var adminUserGroup = new UserGroup()
            {
                IsAdmin = true,
                IsSuper = false,
                Name = "Admin",
                Id = GenerateId(),
                IsManual = false
            };
            UserGroups.Add(adminUserGroup);

            // An existing user keeps its stored password; adminPassword is used only when a new
            // user is generated.
            var adminUser = Users.GetUserByUsername(adminUsername);
            if (adminUser == null)
            {
                var user = GenerateUser(adminUsername, adminPassword);
                Users.Add(user);
                if (string.IsNullOrEmpty(user.Id) == false)
                {
                    adminUserGroup.Users.Add(user.Id);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(adminUser.Id) == false)
                {
                    adminUserGroup.Users.Add(adminUser.Id);
                }
            }
        }

        private void GenerateNewSuperUserGroup()
        {
            var SuperUserGroup = new UserGroup()
            {
                IsAdmin = false,
                IsSuper = true,
                Name = "Super User",
                Id = GenerateId(),
                IsManual = false
            };
            UserGroups.Add(SuperUserGroup);
        }

        /// <summary>
        /// Each user gets a new salt, and the password is hashed with it; the record stores the
        /// hash and the salt, never the plain password. A null password is hashed as the empty
        /// string.
        /// </summary>
        private static User GenerateUser(string username = "admin", string password = "admin", string fullName = "Admin User")
        {
            var salt = PasswordHashing.GenerateSalt();
            var passwordHashed = PasswordHashing.Hash(password ?? "", salt);
            var user = new User()
            {
                Id = GenerateId(),
                IsManual = false,
                Username = username,
                Password = passwordHashed,
                FullName = fullName,
                Salt = salt
            };
            return user;
        }

        /// <summary>
        /// Guarantees a zone with Id "ALL". If one or more exist, their member lists are emptied
        /// instead of being recreated, so the zone's name and other settings are kept; this assumes
        /// Members is not null.
        /// </summary>
        public void EnsureAllZone()
        {
            var allZone = Zones.Where(x => x.Id == "ALL");
            if (allZone == null || allZone.Any() == false)
            {
                Zones.Add(new Zone()
                {
                    BindsRenderers = false,
                    Id = "ALL",
                    IsManual = false,
                    Members = new List<ZoneMember>(),
                    Name = "ALL"
                });
            }
            else
            {
                foreach (var zone in allZone)
                {
                    zone.Members.Clear();
                }
            }
        }

        /// <summary>
        /// Caches the public instance properties once per object; that includes scalar settings and
        /// TypeProperties itself, not only the lists.
        /// </summary>
        public Data()
        {
            this.TypeProperties = typeof(Data).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// A GUID's 16 bytes always encode to 24 Base64 characters ending in "==". Removing the
        /// padding leaves 22 characters, and swapping '/' and '+' for '-' and '_' keeps the id free
        /// of those two characters.
        /// </summary>
        public static string GenerateId()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray())
               .Replace("/", "-")
               .Replace("+", "_")
               .Replace("==", string.Empty);
        }

        /// <summary>
        /// Calls a method named Clear, with no arguments, on the current value of each public
        /// property whose type declares one, which empties the lists. Flags, strings and Version
        /// have no such method and keep their values. Properties holding null are skipped.
        /// </summary>
        public void ClearAll()
        {
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (var property in properties)
            {
                MethodInfo? method = property.PropertyType.GetMethod("Clear");
                if (method != null)
                {
                    var value = property.GetValue(this);
                    if (value != null)
                    {
                        method.Invoke(value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Checks intercoms, then nodes, then expansion panels, an order that differs from
        /// GetDeviceByIp, where panels come before nodes; it returns null when none matches.
        /// </summary>
        public string GetDeviceIpAddress(string deviceId)
        {
            var intercom = Intercoms.GetIntercom(deviceId, null);
            if (intercom != null) return intercom.IpAddress;

            var node = Nodes.GetNode(deviceId);
            if (node != null) return node.IpAddress;

            var expansionPanel = ExpansionPanels.GetExpansionPanel(deviceId);
            if (expansionPanel != null) return expansionPanel.IpAddress;

            return null;
        }

        /// <summary>
        /// Generates a billion ids and throws as soon as one contains a double quote or a space,
        /// the characters checked as protocol-unsafe. Because the Base64 alphabet after
        /// substitution contains neither, the loop runs to completion, which takes a long time.
        /// </summary>
        public static void ChecckGenerateIdForApiUse()
        {
            var count = 1000000000;
            for (int j = 0; j < count; j++)
            {

                var id = Data.GenerateId();
                if (id.Contains('"') || id.Contains(' '))
                {
                    throw new Exception("id not protocol safe");
                }
            }
        }

        /// <summary>
        /// Walks the cached properties and uses the first collection that implements
        /// ICommandStringMappable and reports the requested CommandString. Items that are
        /// IDataObject are copied into a new list, so changes to the returned list don't change
        /// this object. A matching but empty collection gives an empty list; no match gives null.
        /// </summary>
        public List<IDataObject> GetCollectionByCommandString(CommandStrings commandString)
        {
            foreach (var property in this.TypeProperties)
            {
                if (typeof(ICommandStringMappable).IsAssignableFrom(property.PropertyType))
                {
                    var result = property.GetValue(this);
                    // A property whose value is null fails this type test and is passed over, so
                    // the search moves on to the next property.
                    if (result is ICommandStringMappable mappable && mappable.CommandString == commandString)
                    {
                        var dataObjects = new List<IDataObject>();
                        if (result is System.Collections.IEnumerable collection)
                        {
                            foreach (var item in collection)
                            {
                                if (item is IDataObject dataObject)
                                {
                                    dataObjects.Add(dataObject);
                                }
                            }
                            return dataObjects;
                        }
                    }
                }
            }
            return null;
        }
    }
}
