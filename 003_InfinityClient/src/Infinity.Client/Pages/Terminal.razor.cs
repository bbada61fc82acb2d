/*
 * A Blazor page that works as a text terminal: it shows a list of lines and forwards what is typed
 * to a SignalR hub as parsed ApiCommand objects. Only the selected line is drawn as an editable
 * input, and the other lines are plain text. On start it connects to the "apiservice" hub,
 * registers a handler for replies, then logs in and marks itself ready. Pressing Enter runs the
 * line through ActionLine and opens a fresh empty line after it. selectedIndex is shared by
 * rendering, key handling and FocusLine, whose "line{n}" ids match those written during rendering.
 */
namespace Infinity.Client.Pages;

using Infinity.Shared;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http.Json;

[Route("/Terminal")]
public class Terminal : ComponentBase
{
    /// <summary>
    /// Index in lines of the one line rendered as an input; FocusLine also writes it.
    /// </summary>
    private int selectedIndex = 0;
    /// <summary>
    /// Set by the mouse-up handlers to the index of the clicked line.
    /// </summary>
    private int commandSelectedIndex = 0;
    private NavigationManager navigationManager;
    private HubConnection hubConnection;
    /// <summary>
    /// Terminal contents in display order; it starts with one empty line, and replies are inserted
    /// before the last entry.
    /// </summary>
    private List<RelayCommand> lines = new List<RelayCommand>();

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] IJSRuntime js { get; set; }

    [Inject] HttpClient httpClient { get; set; }

    public Terminal(NavigationManager navigationManager)
    {
        this.navigationManager = navigationManager;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\n    body {\n        background-color: black;\n    }\n</style>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "text-green-500 h-screen w-full flex flex-col");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "bg-black text-green-500 h-full w-full flex flex-col font-mono overflow-x-auto overflow-y-auto");
        builder.AddMarkupContent(5, "<div>Infinity        - API terminal version 3.0.</div>");

        for (int i = 0; i < lines.Count; i++)
        {
            // Each callback needs its own copy of the index; capturing i would make every handler
            // see lines.Count after the loop ends.
            int index = i;

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex flex-row");

            if (selectedIndex == index)
            {
                builder.AddMarkupContent(8, "<div class=\"font-bold\">>&nbsp;</div>");
            }
            else
            {
                builder.AddMarkupContent(9, "<div>>&nbsp;</div>");
            }

            // Only the selected line gets an input with change and keyup handlers; every other
            // line is a text div that handles mouse-up.
            if (index == selectedIndex)
            {
                string inputClass;
                // Error lines are red, sent lines are gray on black, and reply lines are gray on
                // white.
                if (lines[i].IsError)
                {
                    inputClass = "text-red-500 bg-black w-full focus:outline-none";
                }
                else if (!lines[i].IsReply)
                {
                    inputClass = "text-gray-500 bg-black w-full focus:outline-none";
                }
                else
                {
                    inputClass = "text-gray-500 bg-white w-full focus:outline-none";
                }

                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "id", $"line{index}");
                builder.AddAttribute(12, "class", inputClass);
                builder.AddAttribute(13, "spellcheck", "false");
                builder.AddAttribute(14, "autocomplete", "off");
                builder.AddAttribute(15, "type", "text");
                builder.AddAttribute(16, "value", lines[i].Text);
                // LineChanged stores the committed text in the RelayCommand that ActionLine later
                // parses.
                builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) => LineChanged(index, e.Value == null ? string.Empty : e.Value.ToString())));
                builder.AddAttribute(18, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this,
                    (KeyboardEventArgs e) => KeyDown(index, e)));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "id", $"line{index}");
                builder.AddAttribute(21, "class", "text-gray-500 w-full");
                builder.AddAttribute(22, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this,
                    (MouseEventArgs s) => OnMouseUp(index, s)));
                builder.AddContent(23, lines[i].Text);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // add empty line
        lines.Add(RelayCommand.Empty);

        hubConnection = new HubConnectionBuilder()
            .WithUrl(navigationManager.BaseUri + "apiservice")
            .WithAutomaticReconnect()
            .Build();

        // If Serialize throws or returns null, "it was null" is shown. The reply goes before the
        // last line, so the empty prompt stays at the end: [A, empty] becomes [A, reply, empty],
        // and the selection moves to index 2.
        hubConnection.On<ApiCommand>("COMMANDRECEIVED", (command) =>
        {
            string text = null;
            try
            {
                text = command.Serialize();
            }
            catch (Exception)
            {
            }

            lines.Insert(lines.Count-1, new RelayCommand { Text = text ?? "it was null", IsReply = true, Command = command });

            selectedIndex = lines.Count - 1; // last line
            StateHasChanged();

            FocusLine(selectedIndex);
        });
        // Appends the close exception's message as a reply line; the message is null when there is
        // no exception.
        hubConnection.Closed += async (e) =>
        {
            await Task.Run(() =>
            {
                lines.Add(new RelayCommand { Text = e?.Message, IsReply = true });
            });
        };

        // The connection must be started before the SendAsync calls below; the login goes out
        // before SetReadyState.
        await hubConnection.StartAsync();

        // the hub answers only a logged-in, ready connection: log in with the JWT the login page left, as the dashboard does
        var jwt = await httpClient.GetStringAsync("api/authdetails");
        await hubConnection.SendAsync("PerformCommand", ApiCommand.Create().Security().Login().AddParameter("jwt", jwt), 0);
        await hubConnection.SendAsync("SetReadyState", true);
    }

    /// <summary>
    /// Formats a duration: 0 gives "&lt;1ms" and 42 gives "42ms".
    /// </summary>
    private string ShowMS(long milliseconds)
    {
        if (milliseconds == 0)
        {
            return "<1ms";
        }
        else
        {
            return milliseconds + "ms";
        }
    }

    public void OnMouseUp(int lineIndex, MouseEventArgs mouseEventArgs)
    {
        commandSelectedIndex = lineIndex;
    }

    public void OnCommandMouseUp(int lineIndex, MouseEventArgs mouseEventArgs)
    {
        commandSelectedIndex = lineIndex;
    }

    /// <summary>
    /// Only the selected line has this handler, so lines[selectedIndex] is the typed line. For [A,
    /// empty] with A selected, Enter gives [A, empty, empty] with index 2 selected. Shift+Enter
    /// first cuts everything after A, re-adds the end line, and gives the same shape.
    /// </summary>
    public async Task KeyDown(int lineIndex, KeyboardEventArgs keyboardEventArgs)
    {
        if (keyboardEventArgs.Code == "Enter")
        {
            if (await ActionLine(lines[selectedIndex]))
            {
                lines[selectedIndex].IsReply = false;
                selectedIndex = lineIndex + 1;

                if (keyboardEventArgs.ShiftKey)
                {
                    //removes lines if shift key is pressed
                    lines.RemoveRange(selectedIndex, lines.Count - selectedIndex);
                }

                if (selectedIndex == lines.Count)
                {
                    lines.Add(RelayCommand.Empty);
                }
                lines.Insert(selectedIndex, RelayCommand.Empty);
                //set chain to next
                selectedIndex++;

                FocusLine(selectedIndex);
            }
        }

        // Runs on every key release, not only Enter, so the selected input keeps focus.
        StateHasChanged();
        FocusLine(selectedIndex);
    }

    /// <summary>
    /// Returns false only for "cls", which rebuilds the list itself. A parse failure marks the line
    /// as an error but still returns true, so KeyDown still moves to a new line.
    /// </summary>
    async Task<bool> ActionLine(RelayCommand line)
    {
        // clear terminal
        if (line.Text == "cls")
        {
            lines.Clear();
            lines.Add(RelayCommand.Empty);
            selectedIndex = 0;
            FocusLine(0);

            return false;
        }

        if (hubConnection != null)
        {
            try
            {
                var c = new ApiCommand();
                // If Parse returns something other than an ApiCommand, the cast throws, and the
                // catch marks the line as an error.
                c = (ApiCommand)c.Parse(line.Text ?? "");

                line.IsError = false;
                if (c != null)
                {
                    // The current selectedIndex goes to the hub along with the command.
                    await hubConnection.SendAsync("PerformCommand", c, selectedIndex);
                }
            }
            catch
            {
                line.IsError = true;
            }
        }

        return true;
    }

    public void LineChanged(int lineIndex, string newValue)
    {
        lines[lineIndex].Text = newValue;
    }

    /// <summary>
    /// Sets the selection and calls the page's "focusInput" script with the element id on a
    /// separate task, without waiting for the result.
    /// </summary>
    void FocusLine(int lineNumber)
    {
        selectedIndex = lineNumber;

        Task.Factory.StartNew(() =>
        {
            var letter = $"line{lineNumber}";
            js.InvokeVoidAsync("focusInput", letter);
        });
    }

    /// <summary>
    /// One terminal line: its text, whether it came from the hub, whether parsing failed, and the
    /// command it carries.
    /// </summary>
    private class RelayCommand
    {
        public string? Text { get; set; }
        public bool IsReply { get; set; }

        public bool IsError { get; set; }

        public ApiCommand Command { get; set; } = new ApiCommand();

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Builds a new instance on every read, so empty lines never share one object and editing
        /// one leaves the others unchanged.
        /// </summary>
        public static RelayCommand Empty { get => new RelayCommand { Text = string.Empty, IsReply = false }; }
    }
}
