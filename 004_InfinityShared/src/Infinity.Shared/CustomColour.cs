/*
 * Declares an empty internal class with no members or behaviour.
 */
using System.Text.Json.Serialization;

namespace Infinity.Shared
{
    internal class CustomColour
    {

    }
}
