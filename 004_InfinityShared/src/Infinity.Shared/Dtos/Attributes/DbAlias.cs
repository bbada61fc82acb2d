/*
 * Marks a property with an optional alternative name held in Alias.
 */
namespace Infinity.Shared.Dtos.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DbAlias : Attribute
    {
        public string? Alias { get; set; }
    }
}
