using Bunit;
using ElneRa.Blazor.Components.Pages;
using Microsoft.AspNetCore.Components.Web;

namespace ElneRa.Tests;

public class HomeTests : KdsTestContext
{
    [Fact]
    public async Task ClickingAStationSavesItAndOpensItsOrders()
    {
        var cut = Render<Home>();
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("button").Count));

        await cut.FindAll("button").Single(b => b.TextContent == "Entrees").ClickAsync(new MouseEventArgs());

        Assert.Equal(["selectedStation", "Entrees"], JSInterop.VerifyInvoke("localStorage.setItem").Arguments);
        Assert.EndsWith("/orders?station=Entrees", Nav.Uri);
    }

    [Fact]
    public void SavedStationStillListedOpensItsOrdersDirectly()
    {
        JSInterop.Setup<string?>("localStorage.getItem", "selectedStation").SetResult("Grill");

        Render<Home>();

        Assert.True(SpinWait.SpinUntil(() => Nav.Uri.EndsWith("/orders?station=Grill"), 5000));
    }

    [Fact]
    public void SavedStationNoLongerListedIsRemovedAndAMessageSaysSo()
    {
        JSInterop.Setup<string?>("localStorage.getItem", "selectedStation").SetResult("Pastry");

        var cut = Render<Home>();

        cut.WaitForAssertion(() => Assert.Contains("Station 'Pastry' is no longer available", cut.Markup));
        JSInterop.VerifyInvoke("localStorage.removeItem");
        Assert.Equal(Nav.BaseUri, Nav.Uri);
    }
}
