/*
 * Data object with an optional colour value string that reports the CustomColour command string;
 * both constructors defer to the base class.
 */
namespace Infinity.Shared.Dtos
{
    public class CustomColour : DataObjectBase, ICommandStringMappable
    {
        public CommandStrings CommandString => CommandStrings.CustomColour;
        public string? ColourValue { get; set; }

        public CustomColour(ICommand command = null)
            : base(command)
        {
        }

        public CustomColour()
            : base()
        {
        }
    }
}
