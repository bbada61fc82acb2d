/*
 * Edits one intercom key inside an update/cancel dialog. On initialisation the key's T/L role pair
 * is turned into a single numeric KeyMode, with latching, VOX, ISO and reply-to-last values
 * converted to selector form. Its colours are resolved, falling back to the object the key is
 * assigned to. The form binds these values and renders a live preview. When the dialog's update
 * button is pressed, Update maps the edited values back onto the same DTO and sends it through the
 * API service as a key update command.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Infinity.Client.Components.Devices.DeviceKeys;

/// <summary>
/// Builds its markup in code rather than Razor, so each frame needs a fixed sequence number; a new
/// element should take an unused number, not renumber existing ones.
/// </summary>
public class EditKeyDialog : ComponentBase
{
    [Inject]
    private DataService dataService { get; set; }

    [Inject]
    private TailwindColourService tailwindColourService { get; set; }

    [Inject]
    private ApiService apiService { get; set; }

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Parameter]
    public Shared.Dtos.Key Data { get; set; }

    /// <summary>
    /// Numeric mode used by the selector and by Update: 0 inherits from the group or IFB, 1 to 5
    /// are the T/L combinations decoded in SetProperties, and -1 marks a pair that has no mode.
    /// </summary>
    [Parameter]
    public int? KeyMode { get; set; }

    [Parameter]
    public int? ReplyToLastTalker { get; set; }

    /// <summary>
    /// Codes of the latching options that are on: 1 is talk latching, and listen latching is stored
    /// as 2 in modes 4 and 5 and as 0 in the others.
    /// </summary>
    [Parameter]
    public List<int> KeyLatching { get; set; }

    [Parameter]
    public int? VoxAuto { get; set; }

    [Parameter]
    public int? KeyIso { get; set; }

    public Shared.Dtos.Key previewKey = new();

    [Parameter]
    public string backgroundColour { get; set; }

    /// <summary>
    /// Colour passed to the preview; it is kept apart from backgroundColour so that the selector
    /// can change the preview without touching Data.
    /// </summary>
    public string previewBackgroundColour { get; set; }

    [Parameter]
    public string foregroundColour { get; set; }

    public string previewForegroundColour { get; set; }

    private string previewText { get; set; }

    /// <summary>
    /// Object the key points at, resolved once in OnInitialized; it supplies fallback colours and
    /// the group membership check for reply-to-last.
    /// </summary>
    private IDataObject assignedDataObject;

    /// <summary>
    /// Stays false unless SetProperties finds the intercom's firmware is at least 3.1.0.
    /// </summary>
    private bool isReplyToLastAllowed = false;

    private const string LabelClass = "min-w-[180px] text-right pr-4";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<UpdateCancelDialog>(0);
        builder.AddComponentParameter(1, "OnAddClick", EventCallback.Factory.Create<Task>(this, Update));
        builder.AddComponentParameter(2, "AutoCloseOnUpdate", true);
        builder.AddComponentParameter(3, "Title", $"{localizer[Resource.edit]} {localizer[Resource.keys]}");
        // The form renders only when a key with a non-empty IntercomId is present; otherwise the
        // dialog shows an empty body.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            if (Data != null && !string.IsNullOrEmpty(Data.IntercomId))
            {
                List<int> keyModes;
                // Modes offered per key type: TalkForward leaves out 2 and 3, Direct and IFB leave
                // out 2, and every other type gets all six.
                switch (Data.Type)
                {
                    case KeyTypes.TalkForward:
                        keyModes = new List<int> { 0, 1, 5, 4 };
                        break;
                    case KeyTypes.Direct:
                        keyModes = new List<int> { 0, 1, 5, 3, 4 };
                        break;
                    case KeyTypes.Ifb:
                        keyModes = new List<int> { 0, 1, 5, 3, 4 };
                        break;
                    default:
                        keyModes = new List<int> { 0, 1, 2, 5, 3, 4 };
                        break;
                }

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "flex flex-row");
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "flex flex-col gap-1 w-full p-2");

                // label
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "flex flex-row");
                content.AddMarkupContent(11, $"<label class=\"{LabelClass}\" for=\"name\">Label</label>");
                content.OpenElement(12, "input");
                content.AddAttribute(13, "type", "text");
                content.AddAttribute(14, "class", "w-full text-dashboard-input");
                content.AddAttribute(15, "id", "name");
                content.AddAttribute(16, "placeholder", GetInheritedLabel());
                content.AddAttribute(17, "value", BindConverter.FormatValue(Data.Label));
                // The binder writes straight into Data.Label on each keystroke, so the label
                // changes on the DTO before Update runs, even if the dialog is later cancelled.
                content.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => Data.Label = value, Data.Label));
                // Lets the renderer treat oninput as the event that updates the value attribute,
                // so the browser's typed text is not overwritten on re-render.
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
                content.CloseElement();

                // key mode
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "flex flex-row items-center");
                content.AddMarkupContent(22, $"<label class=\"{LabelClass}\" for=\"name\">Key Mode</label>");
                content.OpenComponent<KeyMode>(23);
                content.AddComponentParameter(24, "KeyModes", keyModes);
                content.AddComponentParameter(25, "Value", KeyMode);
                content.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => KeyMode = value));
                content.CloseComponent();
                content.CloseElement();

                // iso
                if ((Data.Type == KeyTypes.Talkback || Data.Type == KeyTypes.Direct)
                    && (KeyMode == 1 || KeyMode == 5 || KeyMode == 2 || KeyMode == 3))
                {
                    content.OpenElement(27, "div");
                    content.AddAttribute(28, "class", "flex flex-row items-center");
                    content.AddMarkupContent(29, $"<label class=\"{LabelClass}\" for=\"name\">ISO</label>");
                    content.OpenComponent<KeyIso>(30);
                    content.AddComponentParameter(31, "KeyMode", KeyMode);
                    content.AddComponentParameter(32, "Value", KeyIso);
                    content.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => KeyIso = value));
                    content.CloseComponent();
                    content.CloseElement();
                }

                // reply to last talker
                if (isReplyToLastAllowed && Data.Type == KeyTypes.Group && assignedDataObject != null)
                {
                    // Reply to last talker is offered only on group keys whose own intercom is a
                    // member of that group.
                    if (assignedDataObject is Group group && group.Intercoms != null && group.Intercoms.Contains(Data.IntercomId))
                    {
                        content.OpenElement(34, "div");
                        content.AddAttribute(35, "class", "flex flex-row items-center");
                        content.AddMarkupContent(36, $"<label class=\"{LabelClass}\" for=\"name\">Reply to Last Talker</label>");
                        content.OpenComponent<OnOffSelector>(37);
                        content.AddComponentParameter(38, "Value", ReplyToLastTalker);
                        content.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => ReplyToLastTalker = value));
                        content.CloseComponent();
                        content.CloseElement();
                    }
                }

                // latching and vox auto listen
                if (KeyMode != 0)
                {
                    content.OpenElement(40, "div");
                    content.AddAttribute(41, "class", "flex flex-row items-center");
                    content.AddMarkupContent(42, $"<label class=\"{LabelClass}\" for=\"name\">Key Latching</label>");
                    content.OpenComponent<KeyLatching>(43);
                    content.AddComponentParameter(44, "KeyMode", KeyMode);
                    content.AddComponentParameter(45, "Value", KeyLatching);
                    content.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<List<int>>(this, value => KeyLatching = value));
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(48, "div");
                    content.AddAttribute(49, "class", "flex flex-row items-center");
                    content.AddMarkupContent(50, $"<label class=\"{LabelClass}\" for=\"name\">VOX Auto Listen</label>");
                    content.OpenComponent<VoxAutoListen>(51);
                    content.AddComponentParameter(52, "KeyMode", KeyMode);
                    content.AddComponentParameter(53, "Value", VoxAuto);
                    content.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => VoxAuto = value));
                    content.CloseComponent();
                    content.CloseElement();
                }

                // key colour
                content.OpenElement(55, "div");
                content.AddAttribute(56, "class", "flex flex-row items-center");
                content.OpenElement(57, "label");
                content.AddAttribute(58, "class", LabelClass);
                content.AddAttribute(59, "for", "name");
                content.AddContent(60, localizer[Resource.keycolour].Value);
                content.CloseElement();
                content.OpenComponent<ColourSelector>(62);
                // ColourChanged writes the chosen colour through to Data, while ValueChanged only
                // moves the preview.
                content.AddComponentParameter(63, "ColourChanged", EventCallback.Factory.Create<string>(this, OnBackgroundColourChanged));
                content.AddComponentParameter(64, "Value", previewBackgroundColour);
                content.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => previewBackgroundColour = value));
                content.AddComponentParameter(66, "ValueExpression", (Expression<Func<string>>)(() => previewBackgroundColour));
                content.CloseComponent();
                content.CloseElement();

                // text colour
                content.OpenElement(68, "div");
                content.AddAttribute(69, "class", "flex flex-row items-center");
                content.OpenElement(70, "label");
                content.AddAttribute(71, "class", LabelClass);
                content.AddAttribute(72, "for", "name");
                content.AddContent(73, localizer[Resource.textcolour].Value);
                content.CloseElement();
                content.OpenComponent<ColourSelector>(75);
                content.AddComponentParameter(76, "ColourChanged", EventCallback.Factory.Create<string>(this, OnForegroundColourChanged));
                content.AddComponentParameter(77, "Value", previewForegroundColour);
                content.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, value => previewForegroundColour = value));
                content.AddComponentParameter(79, "ValueExpression", (Expression<Func<string>>)(() => previewForegroundColour));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();

                // preview
                content.OpenElement(81, "div");
                content.AddAttribute(82, "class", "flex flex-row justify-end p-2");
                content.OpenComponent<DtoVisualizer>(83);
                // The preview draws the edited key itself, using the preview colours instead of
                // the key's own.
                content.AddComponentParameter(84, "Data", (IDataObject)Data);
                content.AddComponentParameter(85, "IsSelected", false);
                content.AddComponentParameter(86, "BackgroundColour", previewBackgroundColour);
                content.AddComponentParameter(87, "ForegroundColour", previewForegroundColour);
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Supplies the label placeholder as the name of the assigned item. The key type's name must
    /// match a CommandStrings member, or Enum.Parse throws. The method returns null when Data is
    /// null or no item is found.
    /// </summary>
    protected string GetInheritedLabel()
    {
        if (Data != null)
        {
            var commandString = Enum.Parse<CommandStrings>(Data.Type.ToString());
            var item = dataService.Data.GetObjectByCommandStringId(Data.AssignmentId, commandString, Data.SceneId);
            if (item != null)
            {
                return item.Name;
            }
        }
        return null;
    }

    protected override void OnInitialized()
    {
        // Any KeyLatching or KeyMode passed in is discarded here; SetProperties then rebuilds both
        // from Data, and KeyMode stays 0 only when Data is null.
        KeyLatching = new List<int>();
        KeyMode = 0; // inherit from group/ifb

        SetProperties();

        if (Data != null)
        {
            // Group, IFB and party line keys look up their target by assignment and scene.
            // Talkback and TalkForward keys stand for themselves, and any other type has no
            // assigned object.
            switch (Data.Type)
            {
                case KeyTypes.Group:
                    assignedDataObject = dataService.Data.Groups.GetGroup(Data.AssignmentId, Data.SceneId);
                    break;
                case KeyTypes.Ifb:
                    assignedDataObject = dataService.Data.Ifbs.GetIfb(Data.AssignmentId, Data.SceneId);
                    break;
                case KeyTypes.PartyLine:
                    assignedDataObject = dataService.Data.PartyLines.GetPartyLine(Data.AssignmentId, Data.SceneId);
                    break;
                case KeyTypes.Talkback:
                    assignedDataObject = Data;
                    break;
                case KeyTypes.TalkForward:
                    assignedDataObject = Data;
                    break;
                default:
                    assignedDataObject = null;
                    break;
            }

            // The key's own colours win; the assigned object's colours are used only where the
            // key's colour is null.
            backgroundColour = Data.BackgroundColour;
            foregroundColour = Data.ForegroundColour;

            if (assignedDataObject is IColoured assignedColoured)
            {
                if (Data.BackgroundColour == null)
                    backgroundColour = assignedColoured.BackgroundColour;

                foregroundColour = Data.ForegroundColour;

                if (Data.ForegroundColour == null)
                    foregroundColour = assignedColoured.ForegroundColour;
            }
        }

        // The preview starts from the resolved colours, inherited ones included.
        previewBackgroundColour = backgroundColour;
        previewForegroundColour = foregroundColour;

        base.OnInitialized();
    }

    private void OnForegroundColourChanged(string value)
    {
        if (Data != null)
        {
            // A non-empty colour is stored on Data, the working field and the preview alike.
            if (!string.IsNullOrEmpty(value))
            {
                // value is assigned
                Data.ForegroundColour = foregroundColour = value;
                previewForegroundColour = value;
            }
            else
            {
                // it needs clearing
                Data.ForegroundColour = foregroundColour = previewForegroundColour = value;
            }
        }

        // Re-renders so that the preview picks up the new colour at once.
        StateHasChanged();
    }

    private void OnBackgroundColourChanged(string value)
    {
        if (Data != null)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Data.BackgroundColour = backgroundColour = value;
                previewBackgroundColour = value;
            }
            else
            {
                // Same clearing rule as the text colour: the preview is emptied, not reset to the
                // inherited colour.
                Data.BackgroundColour = backgroundColour = previewBackgroundColour = value;
            }
        }

        StateHasChanged();
    }

    private void SetProperties()
    {
        // Guards the list because OnInitialized is not the only possible caller state.
        if (KeyLatching == null)
        {
            KeyLatching = new List<int>();
        }

        if (Data != null)
        {
            // Decodes the T/L pair into KeyMode. The pairs are: Disabled/Disabled is 0,
            // Disabled/Latch is 4, Latch/Disabled is 3, Latch/Latch is 5, Latch/LatchOneWay is 1,
            // and Toggle with Latch or LatchOneWay is 2. Any other pair gives -1, which Update
            // then leaves untouched.
            switch (Data.T)
            {
                case RoleTL.Disabled:
                    switch (Data.L)
                    {
                        case RoleTL.Disabled:
                            KeyMode = 0;
                            break;
                        case RoleTL.Latch:
                            KeyMode = 4;
                            break;
                        default:
                            KeyMode = -1;
                            break;
                    }
                    break;
                case RoleTL.Latch:
                    switch (Data.L)
                    {
                        case RoleTL.Disabled:
                            KeyMode = 3;
                            break;
                        case RoleTL.Latch:
                            KeyMode = 5;
                            break;
                        case RoleTL.LatchOneWay:
                            KeyMode = 1;
                            break;
                        default:
                            KeyMode = -1;
                            break;
                    }
                    break;
                case RoleTL.Toggle:
                    switch (Data.L)
                    {
                        case RoleTL.Latch:
                            // Toggle/Latch also reads as 2, but Update writes mode 2 back as
                            // Toggle/LatchOneWay, so saving such a key changes its L value.
                            KeyMode = 2;
                            break;
                        case RoleTL.LatchOneWay:
                            KeyMode = 2;
                            break;
                        default:
                            KeyMode = -1;
                            break;
                    }
                    break;
                default:
                    KeyMode = -1;
                    break;
            }

            // Nullable flags become 0/1 integers for the on/off selectors, and a missing VoxAuto
            // counts as 0.
            VoxAuto = Data.VoxAuto ?? 0;
            KeyIso = Data.ActiveIso == true ? 1 : 0;
            ReplyToLastTalker = Data.ReplyToLast == true ? 1 : 0;

            // The listen code depends on the decoded mode. For example, T=Latch and L=Latch give
            // mode 5, so a listen-latching key adds 2, which is the code Update checks for modes 4
            // and 5. Mode 1 adds 0, matching its check of 0.
            if (Data.LatchListenDisabled != true)
                KeyLatching.Add(KeyMode == 4 || KeyMode == 5 ? 2 : 0);
            if (Data.LatchTalkDisabled != true)
                KeyLatching.Add(1);

            // get the intercom
            Shared.Dtos.Intercom intercom = dataService.Data.Intercoms.GetIntercom(Data.IntercomId, Data.SceneId);
            if (intercom != null)
            {
                if (intercom.Firmware != null)
                {
                    // 3.1.0 firmware
                    Version fw3_1_0 = Version.Parse("3.1.0");

                    // CompareTo returns a positive, negative or zero result. Both the newer and
                    // the equal case allow reply-to-last, so the rule is firmware at or above
                    // 3.1.0.
                    int result = Version.Parse(intercom.Firmware).CompareTo(fw3_1_0);

                    if (result > 0)
                    {
                        isReplyToLastAllowed = true;
                    }
                    else if (result < 0)
                    {
                        isReplyToLastAllowed = false;
                    }
                    else
                    {
                        isReplyToLastAllowed = true;
                    }
                }
            }
        }
    }

    private async Task Update()
    {
        if (Data != null)
        {
            // Only colours beginning with "dashboard" are translated through the Tailwind colour
            // table before sending; any other value is sent as stored.
            if (!string.IsNullOrEmpty(Data.BackgroundColour) && Data.BackgroundColour.StartsWith("dashboard"))
            {
                // The lookup uses the working field, which the colour handlers keep equal to
                // Data's colour; a null field sends a null colour.
                var bc = backgroundColour != null ? tailwindColourService.Items[backgroundColour] : null;

                Data.BackgroundColour = bc;
            }

            if (!string.IsNullOrEmpty(Data.ForegroundColour) && Data.ForegroundColour.StartsWith("dashboard"))
            {
                var fc = foregroundColour != null ? tailwindColourService.Items[foregroundColour] : null;

                Data.ForegroundColour = fc;
            }

            // Written on every update, even when the reply-to-last row was not shown.
            Data.ReplyToLast = ReplyToLastTalker == 1;

            // Encodes KeyMode back into the T/L pair, the inverse of the table in SetProperties.
            // Modes -1 and null fall to default and change nothing but the colours and ReplyToLast
            // set above.
            switch (KeyMode)
            {
                case 0:
                    // Mode 0 resets VOX to 0 but leaves the latching and ISO flags as they were.
                    Data.L = RoleTL.Disabled;
                    Data.T = RoleTL.Disabled;
                    Data.VoxAuto = 0;
                    break;
                case 1:
                    Data.L = RoleTL.LatchOneWay;
                    Data.T = RoleTL.Latch;
                    // With a null KeyLatching these expressions yield null instead of true or
                    // false.
                    Data.LatchListenDisabled = !KeyLatching?.Contains(0);
                    Data.LatchTalkDisabled = !KeyLatching?.Contains(1);
                    Data.VoxAuto = VoxAuto;
                    Data.ActiveIso = KeyIso == 1;
                    break;
                case 5:
                    // Mode 5 does not write VoxAuto, so the key keeps its previous VOX value in
                    // this mode.
                    Data.L = RoleTL.Latch;
                    Data.T = RoleTL.Latch;
                    Data.LatchListenDisabled = !KeyLatching?.Contains(2);
                    Data.LatchTalkDisabled = !KeyLatching?.Contains(1);
                    Data.ActiveIso = KeyIso == 1;
                    break;
                case 2:
                    Data.L = RoleTL.LatchOneWay;
                    Data.T = RoleTL.Toggle;
                    // Toggle talk mode never latches listen, whatever the latching selector holds.
                    Data.LatchListenDisabled = true;
                    Data.LatchTalkDisabled = !KeyLatching?.Contains(1);
                    Data.VoxAuto = VoxAuto;
                    Data.ActiveIso = KeyIso == 1;
                    break;
                case 3:
                    Data.L = RoleTL.Disabled;
                    Data.T = RoleTL.Latch;
                    Data.LatchListenDisabled = !KeyLatching?.Contains(0);
                    Data.LatchTalkDisabled = !KeyLatching?.Contains(1);
                    Data.VoxAuto = VoxAuto;
                    Data.ActiveIso = KeyIso == 1;
                    break;
                case 4:
                    // Mode 4 disables talk, so ActiveIso is not written here.
                    Data.L = RoleTL.Latch;
                    Data.T = RoleTL.Disabled;
                    Data.LatchListenDisabled = !KeyLatching?.Contains(2);
                    Data.LatchTalkDisabled = !KeyLatching?.Contains(1);
                    Data.VoxAuto = VoxAuto;
                    break;
                default:
                    break;
            }

            // Sends the whole edited DTO as an update for this key's Id. The dialog closes itself
            // afterwards because AutoCloseOnUpdate is set.
            await apiService.SendCommandAsync(ApiCommand.Create().Key(Data.Id).Update(Data));
        }
    }
}
