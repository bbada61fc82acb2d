/*
 * Holds a stack of open dialogs as pairs of a component type and the parameters to pass to it, and
 * tells listeners through StateChange whenever the stack changes. The ShowDialog overloads and the
 * Show helpers all end in the dictionary overload, which adds to the end of the list.
 * CloseTopDialog removes the last entry, so dialogs close in reverse order of opening.
 */
using Infinity.Client.Components.Dialogs;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Services {
    public class DialogService {
        public event Action? StateChange;

        public bool SupressAutoClose { get; set; }

        /// <summary>
        /// The last element is the top dialog.
        /// </summary>
        public List<(Type, Dictionary<string, object>)> Dialogs { get; set; } = new List<(Type, Dictionary<string, object>)>();

        public void ShowDialog(Type dialog)
        {
            ShowDialog(dialog, new Dictionary<string, object>());
        }

        public void ShowDialog(Type dialog, string parameter, object value)
        {
            ShowDialog(dialog, new Dictionary<string, object>() { { parameter, value } });
        }

        /// <summary>
        /// Parameter names must differ, because the collection initializer adds each pair with
        /// Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        public void ShowDialog(Type dialog, string parameter1, object value1, string parameter2, object value2)
        {
            ShowDialog(dialog, new Dictionary<string, object>() { { parameter1, value1 }, { parameter2, value2 } });
        }

        public void ShowDialog(Type dialog, string parameter1, object value1, string parameter2, object value2, string parameter3, object value3)
        {
            ShowDialog(dialog, new Dictionary<string, object>() { { parameter1, value1 }, { parameter2, value2 }, { parameter3, value3 } });
        }

        public void ShowDialog(Type dialog, string parameter1, object value1, string parameter2, object value2, string parameter3, object value3, string parameter4, object value4)
        {
            ShowDialog(dialog, new Dictionary<string, object>() { { parameter1, value1 }, { parameter2, value2 }, { parameter3, value3 }, { parameter4, value4 } });
        }

        /// <summary>
        /// When CancelAction is omitted, a null value is still stored under CancelAction; the
        /// null-forgiving operator only silences the compiler warning.
        /// </summary>
        public void ShowOkCancel(string message, Action OkAction, Action? CancelAction = null)
        {
            ShowDialog(typeof(OkCancelDialog), "Message", message, "OkAction", OkAction, "CancelAction", CancelAction!);
        }

        /// <summary>
        /// button1Delay is boxed into the dictionary; when it has no value, null is stored under
        /// Button1Delay.
        /// </summary>
        public void ShowAreYouSure(string message, Action YesAction, Action? NoAction = null, int? button1Delay = null)
        {
            ShowDialog(typeof(AreYouSureDialog), "Message", message, "YesAction", YesAction, "NoAction", NoAction!, "Button1Delay", button1Delay!);
        }

        public void ShowCopyMergeCancel(string message, Action CopyAction, Action MergeAction, Action? CancelAction = null)
        {
            ShowDialog(typeof(CopyMergeDialog), "Message", message, "CopyAction", CopyAction, "MergeAction", MergeAction, "CancelAction", CancelAction!);
        }

        public void ShowDialog(Type dialog, Dictionary<string, object> parameters)
        {
            Dialogs.Add((dialog, parameters));
            StateChanged();
        }

        /// <summary>
        /// Does nothing on an empty stack and raises StateChange only when a dialog was removed.
        /// </summary>
        public void CloseTopDialog()
        {
            if (Dialogs.Count > 0)
            {
                Dialogs.RemoveAt(Dialogs.Count - 1);
                StateChanged();
            }
        }

        public void ShowMessageBox(string title, string message)
        {
            ShowDialog(typeof(TextDialog), "Title", title, "Text", message);
        }

        public void StateChanged()
        {
            if (StateChange != null)
            {
                StateChange();
            }
        }
    }
}
