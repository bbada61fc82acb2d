/*
 * Decides whether a command may run for the user attached to it, and keeps a per-command-string
 * map of allowed group ids in a JSON file. LoadCommandStringAuthorization reads that file from a
 * configured path, or builds default entries from admin groups and writes them back. IsAuthorized
 * lets some commands through early, then admin or super users. For everyone else it checks the
 * command against three sources combined for this call only: the user's stored groups, one
 * temporary group per zone those groups list, and an inferred group built from intercom keys. All
 * lookups read the shared dataService.Data.
 */
using System.Text.Json;
using Infinity.Server.Services.Environment;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Infinity.Server.Services.Security;

public class SecurityService
{
	#region Members

	private DataService dataService;
	private readonly IConfiguration configuration;
	private readonly EnvironmentService environmentService;
	private readonly ILogger<SecurityService> logger;
	/// <summary>
	/// When true, IsAuthorized accepts any command that gets past its three early exits.
	/// </summary>
	private readonly bool authenticateEverything = false;
	/// <summary>
	/// Set by LoadCommandStringAuthorization. SaveCommandStringAuthorization writes nothing while
	/// this is null or empty, so Load has to run first.
	/// </summary>
	private string? authorizationFilePath;
	/// <summary>
	/// Starts as an empty map in the constructor and is replaced wholesale by a successful
	/// deserialization. IsAuthorized requires it to be non-null but does not look up entries in it.
	/// </summary>
	private Dictionary<CommandStrings, HashSet<string>>? commandStringAuthorization;

	#endregion
	#region Properties

	/// <summary>
	/// Fixed users with ids "Internal" and "Unauthenticated", created once per service instance.
	/// </summary>
	public User InternalUser { get; private set; }

	public User UnathenticatedUser { get; private set; }

	#endregion
	#region Constructor

	public SecurityService(DataService dataService, IConfiguration configuration, EnvironmentService environmentService, ILogger<SecurityService> logger)
	{
		this.dataService = dataService;
		this.configuration = configuration;
		this.environmentService = environmentService;
		this.logger = logger;
		InternalUser = new User { Id = "Internal", Username = "Internal" };
		UnathenticatedUser = new User { Id = "Unauthenticated", Username = "Unauthenticated" };
		commandStringAuthorization = new();
	}

	#endregion
	#region Security Group Methods

	public void LoadCommandStringAuthorization()
	{
		// With no configured value, an AppDataPath of "/data" on Linux gives
		// "/data/Authorization.dat".
		authorizationFilePath = configuration.GetValue<string>("Database:AuthorizationFilePath", $"{environmentService.AppDataPath}{Path.DirectorySeparatorChar}Authorization.dat");

		if (File.Exists(authorizationFilePath))
		{
			var fileContent = File.ReadAllText(authorizationFilePath);

			// An empty file leaves the map as it was and writes nothing back.
			if (!string.IsNullOrEmpty(fileContent))
			{
				try
				{
					commandStringAuthorization = JsonSerializer.Deserialize<Dictionary<CommandStrings, HashSet<string>>>(fileContent);
				}
				catch
				{
					// The copy overwrites any earlier .error file and keeps the unreadable content
					// before Save replaces the original.
					File.Copy(authorizationFilePath, authorizationFilePath + ".error", true);
					
					// Defaults are added to whatever the map already holds.
					GenerateDefaultData();
					SaveCommandStringAuthorization();

					logger.LogError("Failed to load the Authorization.dat file, a new one has been created. The invalid file can be found at {authorizationFilePath}.error", authorizationFilePath);
				}
			}
		}
		else
		{
			GenerateDefaultData();
			SaveCommandStringAuthorization();

			logger.LogInformation("Authorization.dat file doesn't exist, a new one has been created.");
		}
	}

	public void SaveCommandStringAuthorization()
	{
		if (commandStringAuthorization != null)
		{
			var data = JsonSerializer.Serialize(commandStringAuthorization);

			if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(authorizationFilePath))
			{
				File.WriteAllText(authorizationFilePath, data);
			}
		}
	}

	private void GenerateDefaultData()
	{
		if (commandStringAuthorization != null)
		{
			// Every enum value gets the ids of all IsAdmin groups. For example, admin group A and
			// super group B give each command string the set {A}. Dictionary.Add throws
			// ArgumentException if a key is already present.
			foreach (CommandStrings commandString in Enum.GetValues(typeof(CommandStrings)))
			{
				var adminGroups = dataService.Data.UserGroups.Where(x => x.IsAdmin == true).ToList();

				commandStringAuthorization.Add(commandString, adminGroups.Select(x => x.Id).ToHashSet());

				var superGroups = dataService.Data.UserGroups.Where(x => x.IsSuper == true).ToList();

				if (!commandStringAuthorization.ContainsKey(commandString))
				{
					commandStringAuthorization.Add(commandString, superGroups.Select(x => x.Id).ToHashSet());
				}
			}
		}
	}

	/// <summary>
	/// Returns every group whose Users list contains userId, or an empty list when there are none.
	/// </summary>
	public List<UserGroup>? GetCurrentUserGroups(string userId)
	{
		return dataService.Data.UserGroups.Where(x => x.Users.Contains(userId)).ToList();
	}

	public bool IsAuthorized(ICommand command)
	{
		// Commands whose Origin is anything other than exactly "InfinityApiService" are allowed
		// without any user check.
		if (command.Origin != "InfinityApiService")
		{
			return true;
		}

		// "login" is matched case-insensitively, while "SETSCENE" below is matched
		// case-sensitively.
		if (command.CommandString == CommandStrings.Security && command.Id?.ToLower() == "login")
		{
			return true;
		}

		if (command.CommandString == CommandStrings.SceneRecall && command.Id != "SETSCENE")
		{
			return true;
		}

		if (authenticateEverything)
		{
			return true;
		}

		var currentUser = command.CurrentUser;

		// A null user, an empty user id or a null map all fall through to the false at the end.
		if (currentUser != null && !string.IsNullOrEmpty(currentUser.Id) && commandStringAuthorization != null)
		{
			if (IsAdmin(currentUser) || IsSuper(currentUser))
			{
				return true;
			}

			// Copied into a new set, so the synthetic groups added below exist only for this call
			// and never reach dataService.
			var currentUserGroups = dataService.Data.UserGroups.GetUserGroupsByUserId(currentUser.Id).ToHashSet();
			// Zone ids are gathered from all groups, with nulls dropped and duplicates removed.
			var currentUserZones = currentUserGroups.SelectMany(x => x.Zones).Where(z => z != null).Distinct().ToList();

			if (currentUserGroups != null)
			{
				CreateUserGroupsFromZones(currentUserGroups, currentUserZones);

				// The inferred group is always added, so the set is non-empty when it reaches the
				// Any check.
				var inferredUserGroup = CreateInferredGroup(dataService, currentUser, currentUserGroups);
				currentUserGroups.Add(inferredUserGroup);

				if (currentUserGroups != null && currentUserGroups.Any())
				{
					// SETSCENE is decided only by CanSetScenes in any group, for both SceneRecall
					// and System.
					if ((command.CommandString == CommandStrings.SceneRecall || command.CommandString == CommandStrings.System) && command.Id == "SETSCENE")
					{
						return currentUserGroups.Any(x => x != null && x.CanSetScenes == true);
					}

					// An update that contains a scene is refused unless some group has
					// CanEditScenes. Otherwise the checks continue below.
					if (command.CommandOperator == CommandOperators.Update && command.ContainsScene())
					{
						var userCanEditScenes = currentUserGroups.Any(x => x != null && x.CanEditScenes == true);

						if (!userCanEditScenes)
						{
							return false;
						}
					}

					// For non-Add commands with an id, each listed command string is allowed only
					// if some group lists that id, and User allows only the caller's own id. For
					// example, Source "S1" passes if a zone group holds member S1 under Source.
					// Command strings not listed fall through to true.
					if (!string.IsNullOrEmpty(command.Id) && command.CommandOperator != CommandOperators.Add)
					{
						switch (command.CommandString)
						{
						case CommandStrings.User: return command.Id == currentUser.Id;
						case CommandStrings.UserGroup: return currentUserGroups.Any(x => x?.Id == command.Id);
						case CommandStrings.VirtualPort: return currentUserGroups.Any(x => x != null && x.VirtualPorts.Contains(command.Id));
						case CommandStrings.Group: return currentUserGroups.Any(x => x != null && x.Groups.Contains(command.Id));
						case CommandStrings.Ifb: return currentUserGroups.Any(x => x != null && x.Ifbs.Contains(command.Id));
						case CommandStrings.PartyLine: return currentUserGroups.Any(x => x != null && x.Partylines.Contains(command.Id));
						case CommandStrings.Scene: return currentUserGroups.Any(x => x != null && x.Scenes.Contains(command.Id));
						case CommandStrings.Zone: return currentUserGroups.Any(x => x != null && x.Zones.Contains(command.Id));
						case CommandStrings.Intercom: return currentUserGroups.Any(x => x != null && x.Intercoms.Contains(command.Id));
						case CommandStrings.Node: return currentUserGroups.Any(x => x != null && x.Nodes.Contains(command.Id));
						case CommandStrings.Source: return currentUserGroups.Any(x => x != null && x.Sources.Contains(command.Id));
						case CommandStrings.Destination: return currentUserGroups.Any(x => x != null && x.Destinations.Contains(command.Id));
						case CommandStrings.GpiPort: return currentUserGroups.Any(x => x != null && x.GpiPorts.Contains(command.Id));
						case CommandStrings.GpoPort: return currentUserGroups.Any(x => x != null && x.GpoPorts.Contains(command.Id));
						}
					}

					// Adds need the matching CanAdd flag in any group. Other command strings fall
					// through to true.
					if (!string.IsNullOrEmpty(command.Id) && command.CommandOperator == CommandOperators.Add)
					{
						switch (command.CommandString)
						{
						case CommandStrings.Group: return currentUserGroups.Any(x => x != null && x.CanAddGroups == true);
						case CommandStrings.Ifb: return currentUserGroups.Any(x => x != null && x.CanAddIfbs == true);
						case CommandStrings.PartyLine: return currentUserGroups.Any(x => x != null && x.CanAddPartylines == true);
						case CommandStrings.VirtualPort: return currentUserGroups.Any(x => x != null && x.CanAddVirtualPorts == true);
						case CommandStrings.Scene: return currentUserGroups.Any(x => x != null && x.CanAddScenes == true);
						case CommandStrings.Zone: return currentUserGroups.Any(x => x != null && x.CanAddZones == true);
						}
					}

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Collects the intercom ids from all current groups and finds the keys on those intercoms.
	/// Their AssignmentIds are then grouped by key type. For example, keys on intercom I1 of type
	/// Group assigning G1 and G2 give Groups {G1, G2}. Every Can flag is false, so this group only
	/// widens id checks, and it gets a fresh id on each call.
	/// </summary>
	private static UserGroup CreateInferredGroup(DataService dataService, User currentUser, HashSet<UserGroup> currentUserGroups)
	{
		var distinctIntercomIds = new HashSet<string>();

		foreach (var currentGroup in currentUserGroups)
		{
			foreach (var intercomId in currentGroup.Intercoms)
			{
				distinctIntercomIds.Add(intercomId);
			}
		}

		var keysPerAssignment = dataService.Data.Keys
			.Where(x => !string.IsNullOrEmpty(x.IntercomId) && distinctIntercomIds.Contains(x.IntercomId))
			.GroupBy(x => x.Type)
			.ToDictionary(g => g.Key, g => g.Select(x => x.AssignmentId).Distinct().ToList());

		// Key types with no matching keys leave the out variable null, and the ?? [] below turns
		// it into an empty list.
		keysPerAssignment.TryGetValue(KeyTypes.Group, out var groupIds);
		keysPerAssignment.TryGetValue(KeyTypes.Ifb, out var partylineIds);
		keysPerAssignment.TryGetValue(KeyTypes.PartyLine, out var nodesetIds);
		keysPerAssignment.TryGetValue(KeyTypes.VirtualPort, out var virtualportIds);
		keysPerAssignment.TryGetValue(KeyTypes.Intercom, out var audioIds);
		keysPerAssignment.TryGetValue(KeyTypes.Source, out var videoIds);

		return new UserGroup()
		{
			Id = Data.GenerateId(),
			CanAddGroups = false,
			CanAddIfbs = false,
			CanAddPartylines = false,
			CanDeleteGroups = false,
			CanDeleteIfbs = false,
			CanDeletePartylines = false,
			CanEditGroups = false,
			CanEditIfbs = false,
			CanEditPartylines = false,
			Users = new List<string>() { currentUser.Id },
			IsManual = true,
			IsAdmin = false,
			IsSuper = false,
			Name = "InferredPermissions",
			Groups = [.. groupIds ?? []],
			Ifbs = [.. partylineIds ?? []],
			Partylines = [.. nodesetIds ?? []],
			VirtualPorts = [.. virtualportIds ?? []],
			Intercoms = [.. audioIds ?? []],
			Sources = [.. videoIds ?? []]
		};
	}

	/// <summary>
	/// Builds one unnamed group for each zone that exists and has members, filled with the zone's
	/// member ids per command string. It sets no permission flags, so these groups only widen the
	/// id-based checks.
	/// </summary>
	private void CreateUserGroupsFromZones(HashSet<UserGroup> currentUserGroups, List<string> zones)
	{
		foreach (var zoneId in zones)
		{
			var zone = dataService.Data.Zones.GetZone(zoneId);

			if (zone != null && zone.Members != null)
			{
				var userGroup = new UserGroup()
				{
					Groups = GetMembersForCommandString(zone, CommandStrings.Group),
					Partylines = GetMembersForCommandString(zone, CommandStrings.PartyLine),
					Ifbs = GetMembersForCommandString(zone, CommandStrings.Ifb),
					Intercoms = GetMembersForCommandString(zone, CommandStrings.Intercom),
					Nodes = GetMembersForCommandString(zone, CommandStrings.Node),
					Sources = GetMembersForCommandString(zone, CommandStrings.Source),
					Destinations = GetMembersForCommandString(zone, CommandStrings.Destination),
					GpiPorts = GetMembersForCommandString(zone, CommandStrings.GpiPort),
					GpoPorts = GetMembersForCommandString(zone, CommandStrings.GpoPort),
					VirtualPorts = GetMembersForCommandString(zone, CommandStrings.VirtualPort),
				};


				currentUserGroups.Add(userGroup);
			}
		}
	}

	/// <summary>
	/// Returns the matching MemberIds in order, with duplicates kept. It returns a new empty list
	/// when the zone or its members are null or nothing matches.
	/// </summary>
	private static List<string> GetMembersForCommandString(Zone? targetZone, CommandStrings commandString)
	{
		var groupIds = new List<string>();
		var members = targetZone?.Members?.Where(x => x.CommandString == commandString).Select(x => x.MemberId).ToList();

		if (members != null && members.Any())
		{
			groupIds = members;
		}

		return groupIds;
	}

	/// <summary>
	/// True when any group containing the user has IsAdmin set. An empty user id matches no group.
	/// </summary>
	private bool IsAdmin(User user)
	{
		return dataService.Data.UserGroups.Where(x => !string.IsNullOrEmpty(user.Id) && x.Users.Contains(user.Id)).Any(x => x.IsAdmin == true);
	}

	/// <summary>
	/// Same lookup as IsAdmin, testing IsSuper instead.
	/// </summary>
	private bool IsSuper(User user)
	{
		return dataService.Data.UserGroups.Where(x => !string.IsNullOrEmpty(user.Id) && x.Users.Contains(user.Id)).Any(x => x.IsSuper == true);
	}

	#endregion
}
