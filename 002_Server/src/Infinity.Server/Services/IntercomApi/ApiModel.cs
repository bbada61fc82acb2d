/*
 * Data contracts for the intercom JSON API: each class maps its properties to short JSON keys
 * through JsonPropertyName and overrides Equals and GetHashCode so two instances compare by
 * content rather than by reference. Equals treats a null string and an empty string as the same
 * value, compares lists element by element in order, and compares dictionaries by key regardless
 * of insertion order. GetHashCode folds fields together with a seed of 17 and a multiplier of 23,
 * combining dictionary entries with XOR so that entry order cannot change the hash.
 */
using Infinity.CodeGen;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [GenerateEqualityMethod]
    [System.Runtime.Serialization.DataContract(Name = "render")]
    public class ApiRenderer
    {
        [JsonPropertyName("cu_list")]
        public Dictionary<String, List<String>> RendererCUs { get; set; } = new Dictionary<string, List<string>>();

        [JsonPropertyName("output_lwp")]
        public List<String> OutputChannels { get; set; } = new List<string>();

        [JsonPropertyName("label")]
        public String Name { get; set; }

        [JsonPropertyName("sapEnable")]
        public int SAPEnable { get; set; }

        [JsonPropertyName("lwadvEnable")]
        public int EnableRendererAdvertisement { get; set; }

        public override bool Equals(Object obj)
        {
            if (obj is ApiRenderer other)
            {
                bool isEqual = true;
                // A null or empty Name only matches a null or empty Name on the other side;
                // otherwise the comparison is ordinal, so a difference in case makes the two
                // unequal.
                isEqual &= String.IsNullOrEmpty(this.Name) ? String.IsNullOrEmpty(other.Name) : this.Name.Equals(other.Name, StringComparison.Ordinal);

                if (this.OutputChannels != null && other.OutputChannels != null)
                {
                    // Order matters here: ["a","b"] and ["b","a"] are not equal.
                    isEqual &= Enumerable.SequenceEqual(this.OutputChannels, other.OutputChannels);
                }
                else
                {
                    isEqual &= (this.OutputChannels == other.OutputChannels); // Equal when both are null.
                }

                if (this.RendererCUs != null && other.RendererCUs != null)
                {
                    // Equal counts plus every key of this instance being found in the other with
                    // an identical list means the key sets are the same, so insertion order never
                    // affects the result; each list value is still compared in order.
                    isEqual &= this.RendererCUs.Count == other.RendererCUs.Count && this.RendererCUs.All(kv => other.RendererCUs.TryGetValue(kv.Key, out var otherCus) && Enumerable.SequenceEqual(kv.Value, otherCus));
                }
                else
                {
                    isEqual &= (this.RendererCUs == other.RendererCUs); // Equal when both are null.
                }

                isEqual &= this.SAPEnable == other.SAPEnable;
                isEqual &= this.EnableRendererAdvertisement == other.EnableRendererAdvertisement;

                return isEqual;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // The seed 17 and multiplier 23 make each field's position matter, so swapping two
                // field values generally yields a different hash.
                int hash = 17;
                // An empty Name contributes 0, the same as null, which keeps the hash consistent
                // with Equals treating both as equal.
                hash = hash * 23 + (String.IsNullOrEmpty(this.Name) ? 0 : this.Name.GetHashCode());
                hash = hash * 23 + (this.OutputChannels != null ? this.OutputChannels.Aggregate(17, (h, s) => h * 23 + (s?.GetHashCode() ?? 0)) : 0);
                // Entries are combined with XOR, which is order-independent, so
                // {"a":[...],"b":[...]} hashes alike in either insertion order, as Equals
                // requires; the list inside each entry is still hashed in order.
                hash = hash * 23 + (this.RendererCUs != null ? this.RendererCUs.Aggregate(0, (h, kv) => h ^ (kv.Key.GetHashCode() * 31 + (kv.Value != null ? kv.Value.Aggregate(17, (lh, s) => lh * 23 + (s?.GetHashCode() ?? 0)) : 0))) : 0);
                hash = hash * 23 + this.SAPEnable.GetHashCode();
                hash = hash * 23 + this.EnableRendererAdvertisement.GetHashCode();
                return hash;
            }
        }
    }

    [GenerateEqualityMethod]
    [System.Runtime.Serialization.DataContract]
    public class ApiRole
    {
        [JsonPropertyName("t")]
        public int T { get; set; }

        [JsonPropertyName("l")]
        public int L { get; set; }

        public override bool Equals(Object obj)
        {
            if (obj is ApiRole other)
            {
                bool isEqual = true;
                // Both integer fields must match exactly for the roles to be equal.
                isEqual &= this.T == other.T;
                isEqual &= this.L == other.L;

                return isEqual;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 + this.T.GetHashCode();
                hash = hash * 23 + this.L.GetHashCode();

                return hash;
            }
        }
    }

    [GenerateEqualityMethod]
    [System.Runtime.Serialization.DataContract]
    public class ApiSecurity
    {
        [JsonPropertyName("password")]
        public String Password { get; set; } = String.Empty;

        public override bool Equals(Object obj)
        {
            if (obj is ApiSecurity other)
            {
                bool isEqual = true;
                // Null and empty passwords compare equal; any other value must match ordinally, so
                // case counts.
                isEqual &= String.IsNullOrEmpty(this.Password) ? String.IsNullOrEmpty(other.Password) : this.Password.Equals(other.Password, StringComparison.Ordinal);
                return isEqual;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 + (this.Password != null ? this.Password.GetHashCode() : 0);
               
                return hash;
            }
        }
    }

    [GenerateEqualityMethod]
    [System.Runtime.Serialization.DataContract]
    public class ApiSource
    {
        [JsonPropertyName("voxOn")]
        public int VoxOn { get; set; }

        [JsonPropertyName("voxThreshold")]
        public int VoxThreshold { get; set; }

        [JsonPropertyName("voxDelay")]
        public float VoxDelay { get; set; }

        [JsonPropertyName("voxIndication")]
        public int VoxIndication { get; set; }

        [JsonPropertyName("voxGating")]
        public int VoxGating { get; set; }

        public override bool Equals(Object obj)
        {
            if (obj is ApiSource other)
            {
                bool isEqual = true;
                isEqual &= this.VoxOn == other.VoxOn;
                isEqual &= this.VoxThreshold == other.VoxThreshold;
                // VoxDelay is a float compared with ==, so equality is exact with no tolerance:
                // 0.1f and 0.1000001f are different values.
                isEqual &= this.VoxDelay == other.VoxDelay;
                isEqual &= this.VoxIndication == other.VoxIndication;
                isEqual &= this.VoxGating == other.VoxGating;

                return isEqual;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 + this.VoxOn.GetHashCode();
                hash = hash * 23 + this.VoxThreshold.GetHashCode();
                hash = hash * 23 + this.VoxDelay.GetHashCode();
                hash = hash * 23 + this.VoxIndication.GetHashCode();
                hash = hash * 23 + this.VoxGating.GetHashCode();

                return hash;
            }
        }
    }

    [GenerateEqualityMethod]
    [System.Runtime.Serialization.DataContract]
    public class ApiVirtualPort
    {
        [JsonPropertyName("bgcolor")]
        public String BackgroundColour { get; set; } = String.Empty;

        [JsonPropertyName("fgcolor")]
        public String ForegroundColour { get; set; } = String.Empty;

        [JsonPropertyName("name")]
        public String Label { get; set; } = String.Empty;

        [JsonPropertyName("listen_lwp")]
        public Dictionary<string, string> ListenLWP { get; set; } = new Dictionary<string, string>();

        public override bool Equals(Object obj)
        {
            if (obj is ApiVirtualPort other)
            {
                bool isEqual = true;
                // All three strings follow the same rule: null and empty match each other, and
                // anything else must match ordinally.
                isEqual &= String.IsNullOrEmpty(this.BackgroundColour) ? String.IsNullOrEmpty(other.BackgroundColour) : this.BackgroundColour.Equals(other.BackgroundColour, StringComparison.Ordinal);
                isEqual &= String.IsNullOrEmpty(this.ForegroundColour) ? String.IsNullOrEmpty(other.ForegroundColour) : this.ForegroundColour.Equals(other.ForegroundColour, StringComparison.Ordinal);
                isEqual &= String.IsNullOrEmpty(this.Label) ? String.IsNullOrEmpty(other.Label) : this.Label.Equals(other.Label, StringComparison.Ordinal);

                if (this.ListenLWP != null && other.ListenLWP != null)
                {
                    // The count check plus a lookup of every key in the other dictionary makes the
                    // comparison independent of insertion order; values are compared with string
                    // Equals.
                    isEqual &= this.ListenLWP.Count == other.ListenLWP.Count && this.ListenLWP.All(kv => other.ListenLWP.ContainsKey(kv.Key) && other.ListenLWP[kv.Key].Equals(kv.Value));
                }
                else
                {
                    isEqual &= (this.ListenLWP == other.ListenLWP); // Equal when both are null.
                }

                return isEqual;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                // Empty strings hash to 0 like null, consistent with Equals treating them alike.
                hash = hash * 23 + (String.IsNullOrEmpty(this.BackgroundColour) ? 0 : this.BackgroundColour.GetHashCode());
                hash = hash * 23 + (String.IsNullOrEmpty(this.ForegroundColour) ? 0 : this.ForegroundColour.GetHashCode());
                hash = hash * 23 + (String.IsNullOrEmpty(this.Label) ? 0 : this.Label.GetHashCode());
                // XOR over the entries keeps the hash independent of dictionary order, matching
                // the order-independent Equals above; a null value contributes only its key's
                // share.
                hash = hash * 23 + (this.ListenLWP != null ? this.ListenLWP.Aggregate(0, (h, kv) => h ^ (kv.Key.GetHashCode() * 31 + (kv.Value?.GetHashCode() ?? 0))) : 0);

                return hash;
            }
        }
    }
}
