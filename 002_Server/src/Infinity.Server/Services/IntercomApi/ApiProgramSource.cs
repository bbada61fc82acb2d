using Infinity.CodeGen;
using Infinity.Shared.Dtos;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract(Name = "program_src")]
    [GenerateEqualityMethod]
    public partial class ApiProgramSource
    {
        /// <summary>
        /// Livewire channel for program source
        /// </summary>
        [JsonPropertyName("lwp")]
        public string LivewireChannel { get; set; } = string.Empty;
        /// <summary>
        /// Program source label
        /// </summary>
        [JsonPropertyName("label")]
        public string Label { get; set; } = string.Empty;
    }
}
