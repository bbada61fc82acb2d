/*
 * Describes one IFB record: display settings, a program source, the sources and destinations it
 * uses, and four separate intercom lists, one per level, each holding ID strings.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class IFB : Model
    {
        public string? LastSceneAction { get; set; }

        public string? TempHostIntercom { get; set; }
        /// <summary>
        /// The four numbered PriorityDim strings sit beside the four numbered intercom level lists;
        /// each is its own property, so any code that works per level must name each one
        /// explicitly.
        /// </summary>
        public string? PriorityDim1 { get; set; }
        public string? PriorityDim2 { get; set; }
        public string? PriorityDim3 { get; set; }
        public string? PriorityDim4 { get; set; }
        public string? ReverseSource { get; set; }

        public string? ID { get; set; }

        public string? Name { get; set; }

        public string? BackgroundColour { get; set; }

        public string? ForegroundColour { get; set; }

        public string? Scene { get; set; }

        public List<string>? IntercomsLevel1 { get; set; }
        public List<string>? IntercomsLevel2 { get; set; }
        public List<string>? IntercomsLevel3 { get; set; }
        public List<string>? IntercomsLevel4 { get; set; }

        public List<string>? Sources { get; set; }

        public string? ProgramSource { get; set; }

        public List<string>? Destinations { get; set; }
    }
}
