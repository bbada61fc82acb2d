/*
 * Builds a shared ExpansionPanel from an old expansion panel record, copying its identity and
 * address and giving the runtime state flags fixed starting values.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;
using ExpansionPanel = Infinity.Shared.Dtos.ExpansionPanel;


namespace Infinity.Server.DataUpgrade;

public static class ExpansionConverter
{
    public static ExpansionPanel Convert(Dtos.ExpansionPanel expansionPanel)
    {
        // Only name, ID, IP address, manual flag, key count, render budget and type come from the
        // old record. Online, error and firmware-update flags start false and IsAbove starts true.
        // The web login is reset to username "user" with no password.
        return new ExpansionPanel()
        {
            Name = expansionPanel.Name,
            Id = expansionPanel.ID,
            IpAddress = expansionPanel.IPAddress,
            IsManual = PrimativeTypeConverter.StringToBoolean(expansionPanel.IsManual),
            IsOnline = false,
            IsUnAuthorized = false,
            DoNotRender = false,
            Firmware = "Daaamn",
            HasReplyKey = false,
            IsErrorState = false,
            IsAbove = true,
            IsFirmwareUpdating = false,
            IsFirmwareValid = false,
            KeyCount = PrimativeTypeConverter.StringToInt(expansionPanel.NumberOfKeys),
            RenderBudget = PrimativeTypeConverter.IntToInt(expansionPanel.RenderBudget),
            Type = PrimativeTypeConverter.StringToInt(expansionPanel.Type),
            WebPassword = null,
            WebUsername = "user"
        };
    }
}
