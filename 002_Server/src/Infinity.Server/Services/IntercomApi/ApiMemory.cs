using Infinity.Shared.Dtos;
using Infinity.CodeGen;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infinity.Server.Services.IntercomApi
{
    [DataContract]
    [GenerateEqualityMethod]
    public partial class ApiMemory
    {
        /// <summary>
        /// The Key layout as dimensions
        /// </summary>
        public int[][] KeyLayout { get; set; }
        /// <summary>
        /// The number of keys
        /// </summary>
        public int KeyCount { get; set; }

        /// <summary>
        /// GPI struct for memory
        /// </summary>
        public List<ApiGpiFunction> GpiList { get; set; } = new List<ApiGpiFunction>();
        /// <summary>
        /// GPO struct for memory
        /// </summary>
        public List<ApiGpoFunction> GpoList { get; set; } = new List<ApiGpoFunction>();
    }
}
