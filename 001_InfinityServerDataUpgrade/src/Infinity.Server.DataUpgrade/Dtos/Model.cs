/*
 * Base for the old DTOs, whose IsManual flag is kept as text and parsed later.
 */
namespace Infinity.Server.DataUpgrade
{
    public abstract class Model
    {
        public string? IsManual { get; set; }
    }
}
