namespace Infinity.Shared.Dtos.Attributes
{
    /// <summary>
    /// Class Ignore.
    /// </summary>
    /// <seealso cref="Attribute" />
    [AttributeUsage(AttributeTargets.All)]
    public class Ignore : Attribute
    { }
}
