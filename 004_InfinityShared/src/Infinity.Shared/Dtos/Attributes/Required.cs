namespace Infinity.Shared.Dtos.Attributes
{
    /// <summary>
    /// Class Required.
    /// </summary>
    /// <seealso cref="Attribute" />
    [AttributeUsage(AttributeTargets.All)]
    public class Required : Attribute
    { }
}
