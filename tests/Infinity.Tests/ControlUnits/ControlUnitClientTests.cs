using Bunit;
using Infinity.Client;
using Infinity.Client.Components;
using Infinity.Client.Components.Groups;
using Infinity.Client.Components.Ifbs;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Infinity.Tests.ControlUnits;

public class ControlUnitClientTests
{
    private static BunitContext CreateContext()
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://localhost/") });
        context.Services.AddClientServices();
        return context;
    }

    [Fact]
    public void AddGroupDialogRefusesAnEmptyName()
    {
        using var context = CreateContext();
        var dialog = context.Render<AddGroupDialog>();
        string AddButtonClass() => dialog.Find("[data-id=twoButtonDialogButton1]").GetAttribute("class");

        dialog.Find("#groupName").Input("G1");
        dialog.WaitForAssertion(() => Assert.DoesNotContain("bg-dashboard-disabled", AddButtonClass()), TimeSpan.FromSeconds(5));

        dialog.Find("#groupName").Input("");
        dialog.WaitForAssertion(() => Assert.Contains("bg-dashboard-disabled", AddButtonClass()), TimeSpan.FromSeconds(5));
        Assert.Contains("A value is required", dialog.Markup);
    }

    [Fact]
    public void IfbPanesAdoptWhatIsDroppedAndReleaseWhatIsDraggedOut()
    {
        using var context = CreateContext();
        var ifb = new Infinity.Shared.Dtos.Ifb { Id = "f1", Name = "IFB" };
        context.Services.GetRequiredService<StateService>().SelectedIfb = ifb;

        var drops = new[]
        {
            context.Render<IfbProgramSources>(p => p.Add(x => x.Data, ifb)).FindComponent<DragDropCommand>().Instance,
            context.Render<IfbDeviceLevel>(p => p.Add(x => x.Data, ifb).Add(x => x.Level, 1)).FindComponent<DragDropCommand>().Instance,
            context.Render<IfbDestinations>(p => p.Add(x => x.Data, ifb)).FindComponent<DragDropCommand>().Instance,
        };

        foreach (var drop in drops)
            Assert.Equal((CommandOperators.Adopt, CommandOperators.Release), (drop.DropInCommandOperator, drop.DragOutCommandOperator));
    }
}
