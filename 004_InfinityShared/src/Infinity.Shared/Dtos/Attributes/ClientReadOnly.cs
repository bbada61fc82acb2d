namespace Infinity.Shared.Dtos.Attributes
{
    /// <summary>
    /// Class ClientReadOnly.
    /// </summary>
    /// <seealso cref="Attribute" />
    [AttributeUsage(AttributeTargets.All)]
    internal class ClientReadOnly : Attribute
    { }
}
