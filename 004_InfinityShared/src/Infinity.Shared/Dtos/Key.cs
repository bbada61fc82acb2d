/*
 * Holds one intercom key, plus static helpers that convert key types between KeyTypes values,
 * short lowercase strings and data objects. KeyTypeFromString and KeyTypeToString are inverses for
 * the seven named types. DtoToKeyType chooses a key type from the runtime class of an object.
 */
using System;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class Key : DataObjectBase, ICommandStringMappable, ISceneMember, IColoured
{
	public Key(ICommand command = null) : base(command)	{}
	public Key() { }

	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.Key;

	#region STRUCTURE VARIABLES
	
	public string LastSceneAction { get; set; }
	public string AssignmentId { get; set; }
	public string SceneId { get; set; }
	public RoleTL? T { get; set; }
	public RoleTL? L { get; set; }

	public string BackgroundColour { get; set; }
	public string ForegroundColour { get; set; }
	public KeyTypes Type { get; set; }
	public string Label { get; set; }
	public bool? LatchListenDisabled { get; set; }
	public bool? LatchTalkDisabled { get; set; }
	public int? VoxAuto { get; set; }
	public bool? ActiveIso { get; set; }
	public string IntercomId { get; set; }
	public int? Index { get; set; }
	public bool ReplyToLast { get; set; }

	#endregion
		
	#region METHODS

		/// <summary>
		/// Matching ignores case, so "IFB" and "ifb" both give KeyTypes.Ifb. Null, empty and
		/// unmatched strings all give KeyTypes.Unknown.
		/// </summary>
		public static KeyTypes KeyTypeFromString(string type)
		{
            if (!string.IsNullOrEmpty(type))
            {
                var retVal = type.ToLower() switch
                {
                    "peer" => KeyTypes.Intercom,
                    "party" => KeyTypes.PartyLine,
                    "ifb" => KeyTypes.Ifb,
                    "lwp" => KeyTypes.Source,
                    "group" => KeyTypes.Group,
                    "vp" => KeyTypes.VirtualPort,
                    "onair" => KeyTypes.OnAir,
                    _ => KeyTypes.Unknown,
                };
                return retVal;
            }
            else
            {
                return KeyTypes.Unknown;
            }
		}

        /// <summary>
        /// Returns the same lowercase strings that KeyTypeFromString accepts, so a round trip such
        /// as "Party" to PartyLine and back yields "party". Unknown and any unlisted value give
        /// null.
        /// </summary>
        public static string KeyTypeToString(KeyTypes type)
        {
			return type switch
			{
				KeyTypes.Unknown => null,
				KeyTypes.Intercom => "peer",
				KeyTypes.Source => "lwp",
				KeyTypes.Group => "group",
				KeyTypes.Ifb => "ifb",
				KeyTypes.PartyLine => "party",
				KeyTypes.VirtualPort => "vp",
				KeyTypes.OnAir => "onair",
				_ => null,
			};
        }

        /// <summary>
        /// The checks are separate ifs rather than else-ifs, so if an object matched several of
        /// them, the last matching check would win. A Key returns its own Type field rather than a
        /// fixed value. Null, or an object of any other class, returns Unknown.
        /// </summary>
        public static KeyTypes DtoToKeyType(IDataObject data)
		{
            KeyTypes retVal = KeyTypes.Unknown;
			
            if (data != null)
            {
                if (data is Group)
                    retVal = KeyTypes.Group;

                if (data is Ifb)
                    retVal = KeyTypes.Ifb;

                if (data is PartyLine)
                    retVal = KeyTypes.PartyLine;

                if (data is VirtualPort)
                    retVal = KeyTypes.VirtualPort;
                
                if (data is Source)
                    retVal = KeyTypes.Source;

                if (data is Intercom)
                    retVal = KeyTypes.Intercom;

                if (data is Key key)
                    retVal = key.Type;
            }
            return retVal;
        }

		#endregion
	}
