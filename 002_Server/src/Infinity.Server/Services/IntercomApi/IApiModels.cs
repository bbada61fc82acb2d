/*
 * Defines the data shapes exchanged with an intercom API, plus one mapping routine. Most classes
 * fix their JSON key names with JsonPropertyName, so System.Text.Json reads and writes the
 * device's spellings. NodeRecord, ApiDashboard, ApiGpiFunction and ApiGpoFunction carry no such
 * attributes, so they keep whatever naming the serializer is configured with. ApiExpansionPanel is
 * the only class with logic: FromIntercom resolves an intercom's panel ids through the DataService
 * store and passes each usable panel to FromExpansionPanel for copying. Most string properties
 * start as empty strings and collections as empty instances, so a fresh object has no null there.
 */
using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [GenerateEqualityMethodAttribute]
    public partial class NodeRecord
    {
        /// <summary>
        /// Neither property has an initializer, so a new NodeRecord holds null for both until they
        /// are set.
        /// </summary>
        public string IpAddress { get; set; }
        public string NodeId { get; set; }
    }
    [GenerateEqualityMethodAttribute]
    public partial class ApiDashboard
    {
        public string DahsboardVersion { get; set; } = string.Empty;

        public string SiteID { get; set; } = string.Empty;
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiExpansionPanel
    {
        [JsonPropertyName("id")]
        public string ID { get; set; }

        [JsonPropertyName("key_count")]
        public int KeyCount { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        /// <summary>
        /// Copies a stored panel's Id, KeyCount and IpAddress into the API shape, and the IP
        /// address travels under the "address" key. A null panel yields null.
        /// </summary>
        public static ApiExpansionPanel FromExpansionPanel(ExpansionPanel expansionPanel)
        {

            if (expansionPanel != null)
            {
                return new ApiExpansionPanel()
                {
                    ID = expansionPanel.Id,
                    KeyCount = expansionPanel.KeyCount,
                    Address = expansionPanel.IpAddress
                };
            }

            return null;
        }


        /// <summary>
        /// Walks the intercom's ExpansionPanels ids in order and looks each one up in the data
        /// store. Ids the store can't resolve and panels flagged IsManual are left out. For ids [A,
        /// B, C], where B is unknown and C is manual, the result holds only A. An intercom with no
        /// ids gives an empty list rather than null.
        /// </summary>
        public static List<ApiExpansionPanel> FromIntercom(Intercom intercom, DataService dataService)
        {
            List<ApiExpansionPanel> result = new List<ApiExpansionPanel>();
            foreach (string id in intercom.ExpansionPanels)
            {
                ExpansionPanel expansionPanel = dataService.Data.ExpansionPanels.GetExpansionPanel(id);
                if (expansionPanel != null && !expansionPanel.IsManual)
                {
                    ApiExpansionPanel apiExpansionPanel = FromExpansionPanel(expansionPanel);
                    if (apiExpansionPanel != null)
                    {
                        result.Add(apiExpansionPanel);
                    }
                }
            }
            return result;
        }
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiFirmware
    {
        /// <summary>
        /// JsonIgnore keeps this flag out of serialized output and out of deserialization, so only
        /// code sets it.
        /// </summary>
        [JsonIgnore]
        public bool UnAuthorized { get; set; }  

        [JsonPropertyName("bank0")]
        public string Bank0 { get; set; } = string.Empty;

        [JsonPropertyName("bank1")]
        public string Bank1 { get; set; } = string.Empty;

        /// <summary>
        /// These keys contain a space and capitals ("Current bank", "Target bank").
        /// ApiFirmwareUpload and ApiFirmwareCurrentBankOnly use "current_bank" and "target_bank"
        /// instead, so the shapes are not interchangeable on the wire.
        /// </summary>
        [JsonPropertyName("Current bank")]
        public string CurrentBank { get; set; } = string.Empty;

        [JsonPropertyName("Target bank")]
        public string TargetBank { get; set; } = string.Empty;

        [JsonPropertyName("reboot")]
        public int Reboot { get; set; }
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiFirmwareCurrentBankOnly
    {
        /// <summary>
        /// Carries only the current bank under its snake_case key, with no other firmware field.
        /// </summary>
        [JsonPropertyName("current_bank")]
        public string CurrentBank { get; set; } = string.Empty;
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiFirmwareRebootOnly
    {
        /// <summary>
        /// Carries only the reboot value, and a new instance holds 0.
        /// </summary>
        [JsonPropertyName("reboot")]
        public int Reboot { get; set;}
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiFirmwareUpload
    {
        [JsonPropertyName("bank0")]
        public string Bank0 { get; set; } = string.Empty;

        [JsonPropertyName("bank1")]
        public string Bank1 { get; set; } = string.Empty;

        [JsonPropertyName("current_bank")]
        public string CurrentBank { get; set; } = string.Empty;

        [JsonPropertyName("target_bank")]
        public string TargetBank { get; set; } = string.Empty;
    }


    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiFp
    {
        /*
         * Send as:
         * 
            { 
              "brightness": 5,
              "displayreverse": 1,
              "dimlevel": 1,
              "displaytimeout": 30,
              "talklatchtime": 0.75,
              "menubuttonlock": 0,
              "actmicbuttonlock": 0,
              "volmutebuttonlock": 0,
              "auxmutebuttonlock": 0
            }
         */

        [JsonPropertyName("brightness")]
        public int Brightness { get; set; }

        /// <summary>
        /// These switch-like settings are plain ints that match the 0/1 values in the sample above.
        /// Nothing here limits them to that range.
        /// </summary>
        [JsonPropertyName("displayreverse")]
        public int Displayreverse { get; set; }

        [JsonPropertyName("dimlevel")]
        public int Dimlevel { get; set; }

        [JsonPropertyName("displaytimeout")]
        public int Displaytimeout { get; set; }

        /// <summary>
        /// This is the only fractional setting, held as a float so that a value like 0.75
        /// round-trips.
        /// </summary>
        [JsonPropertyName("talklatchtime")]
        public float Talklatchtime { get; set; }

        [JsonPropertyName("menubuttonlock")]
        public int Menubuttonlock { get; set; }

        [JsonPropertyName("actmicbuttonlock")]
        public int Actmicbuttonlock { get; set; }

        [JsonPropertyName("volmutebuttonlock")]
        public int Volmutebuttonlock { get; set; }

        [JsonPropertyName("auxmutebuttonlock")]
        public int Auxmutebuttonlock { get; set; }
    }

    [GenerateEqualityMethodAttribute]
    public partial class ApiGpiFunction
    {
        /*
        "path": "/gpi/function/16",
        "name": null
        */

        public int? ID { get; set; } = null;

        /// <summary>
        /// The sample above shows "name": null, and deserializing that replaces this empty default
        /// with null.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiGpioFuntion
    {
        [JsonPropertyName("out")]
        public string Out { get; set; } = string.Empty;

        [JsonPropertyName("mode")]
        public string Mode { get; set; } = string.Empty;

        [JsonPropertyName("out-inactive-val")]
        public int OutInactiveValue { get; set; }

        /// <summary>
        /// -1 stays in place when a payload omits out-active-val, while OutInactiveValue falls back
        /// to 0. A missing active value can therefore be told apart from one set to 0.
        /// </summary>
        [JsonPropertyName("out-active-val")]
        public int OutActiveValue { get; set; } = -1;
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiGpioFunctionList
    {
        /// <summary>
        /// The list starts empty, so a new instance serializes "function" as [] rather than null.
        /// </summary>
        [JsonPropertyName("function")]
        public List<ApiGpioFuntion> Function { get; set; } = new List<ApiGpioFuntion>();
    }

    [GenerateEqualityMethodAttribute]
    public partial class ApiGpoFunction
    {
        public int? ID { get; set; } = null;

        public string Name { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;
    }
    
    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiGroup
    {
        /*
            {
              "group": {
                "1": {
                  "bgcolor": "#ff44dd",
                  "default_role": {
                    "ifb": true,
                    "program_out": false,
                    "reverse_in": false
                  },
                  "fgcolor": "#44ff44",
                  "listen_lwp": {},
                  "member": 115,
                  "name": "new group",
                  "vp_list": []
                },
                "number_of_sets": 8
              }
            }
        */

        [JsonPropertyName("bgcolor")]
        public string BackgroundColour { get; set; } = string.Empty;

        /// <summary>
        /// Holds one numbered entry inside the sample's "group" object, not the wrapper, so
        /// number_of_sets has no property here.
        /// </summary>
        [JsonPropertyName("fgcolor")]
        public string ForegroundColour { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Label { get; set; } = string.Empty;

        [JsonPropertyName("member")]
        public int Member { get; set; }

        /// <summary>
        /// Starts as a fresh ApiRole, so default_role is emitted as an object even when it is never
        /// assigned.
        /// </summary>
        [JsonPropertyName("default_role")]
        public ApiRole DefaultRole { get; set; } = new ApiRole();

        /// <summary>
        /// listen_lwp and vp_list start empty, matching the {} and [] in the sample above.
        /// </summary>
        [JsonPropertyName("listen_lwp")]
        public Dictionary<string,string> ListenLWP { get; set; } = new Dictionary<string, string>();

        [JsonPropertyName("vp_list")]
        public List<string> VirtualPorts { get; set; } = new List<string>();
    }
    
    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiIfb
    {
        [JsonPropertyName("bgcolor")]
        public string BackgroundColour { get; set; } = string.Empty;

        [JsonPropertyName("fgcolor")]
        public string ForegroundColour { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Priority and the four per-priority dim values are nullable and start as null, so a
        /// payload that omits them leaves null instead of 0.
        /// </summary>
        [JsonPropertyName("priority")]
        public int? Priority { get; set; } = null;

        [JsonPropertyName("program_src_lwp")]
        public string ProgramSrcLwp { get; set; } = string.Empty;

        [JsonPropertyName("priority1_dim")]
        public int? Proirity1Dim { get; set; } = null;

        [JsonPropertyName("priority2_dim")]
        public int? Proirity2Dim { get; set; } = null;

        [JsonPropertyName("priority3_dim")]
        public int? Proirity3Dim { get; set; } = null;

        [JsonPropertyName("priority4_dim")]
        public int? Proirity4Dim { get; set; } = null;

        [JsonPropertyName("reverse_src_lwp")]
        public string ReverseSrcLwp { get; set; } = string.Empty;
    }

    [DataContract]
    [GenerateEqualityMethodAttribute]
    public partial class ApiInput
    {
        /// <summary>
        /// Holds one numbered entry of the "input" object sketched below. num_in_conn sits beside
        /// the entries and has no property here.
        /// </summary>
        [JsonPropertyName("rtpa")]
        public string RTPA { get; set; } = string.Empty;

        [JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;

        /*
        "input": {
            "1": {
              "rtpa": "",
              "label": "in 1"
            },
            "num_in_conn": 1
          }
         */
    }
}
