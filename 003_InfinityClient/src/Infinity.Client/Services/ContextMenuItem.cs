/*
 * Holds one context menu entry: its text, click action and enabled flag.
 */
namespace Infinity.Client.Services {

    public class ContextMenuItem {
        public string? Text { get; set; }
        public Action? OnCLick { get; set; }

        public bool IsEnabled { get; set; } = true;
    }

}
