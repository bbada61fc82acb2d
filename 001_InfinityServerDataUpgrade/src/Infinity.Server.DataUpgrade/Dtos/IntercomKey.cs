/*
 * Describes one key on an intercom: its label, colours, assignment, and latch and vox options,
 * identified by intercom and index.
 */
namespace Infinity.Server.DataUpgrade.Dtos
{
    public class IntercomKey : Model
    {
        public string? InheritedText { get; set; }

        /// <summary>
        /// Pressed states, latch settings and the vox option are all strings rather than bools, so
        /// reading any of them needs a parse step.
        /// </summary>
        public string? IsLPressed { get; set; }

        public string? IsTPressed { get; set; }

        public string? LastSceneAction { get; set; }

        public string? Scene { get; set; }

        public string? Intercom { get; set; }

        public string? Label { get; set; }

        public string? LatchListenDisabled { get; set; }

        public string? LatchTalkDisabled { get; set; }

        public string? AssignmentType { get; set; }

        public string? VoxAuto { get; set; }

        public string? BackgroundColour { get; set; }

        public string? ForegroundColour { get; set; }

        public string? AssignmentID { get; set; }

        public string? ID { get; set; }

        public string? Index { get; set; }

        public string? T { get; set; }

        public string? L { get; set; }
        public string? ActiveISO { get; set; }
    }
}
