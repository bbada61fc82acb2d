/*
 * Holds one context button's label, colour, click Action, access command and flags; UpdateState
 * lets the button adjust itself to the selected data before rendering.
 */
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components.Buttons;

public class ContextButton
{
    public string Text { get; set; }
    public Action<ContextButton, IDataObject>? UpdateState { get; set; }
    public Action<IDataObject>? Action { get; set; }
    public string? Colour { get; set; }

    public string? DataId { get; set; }
    public CommandStrings CommandString { get; set; }
    public CommandOperators CommandOperators { get; set; }

    public bool IsEnabled { get; set; } = true;
    public bool IsVisible { get; set; } = true;
}
