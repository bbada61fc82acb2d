/*
 * Holds the state of one shared context menu: its title, its items and its visibility.
 * OnToggleChanged is raised on every assignment to IsContextVisible, even one that leaves the
 * value unchanged. Hiding the menu clears the items and the title before listeners are notified.
 */
namespace Infinity.Client.Services {
    public class ContextMenuService {
        public event Action? OnToggleChanged;

        bool isContextVisible;
        public bool IsContextVisible {
            get {
                return isContextVisible;
            }
            set {
                isContextVisible = value;
                if (!isContextVisible) ClearContextItems();
                if (OnToggleChanged != null) OnToggleChanged();
            }
        }

        public List<ContextMenuItem> ContextMenuItems { get; set; } = new List<ContextMenuItem>();

        public string? Title { get; set; }

        public void ToggleContextMenu()
        {
            IsContextVisible = !IsContextVisible;
        }

        public void ClearContextItems()
        {
            ContextMenuItems.Clear();
            Title = null;
        }
    }
}
