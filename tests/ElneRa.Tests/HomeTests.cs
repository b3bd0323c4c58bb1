using Bunit;
using ElneRa.Shared;
using KdsServer;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using ElneRa.Blazor.Components.Pages;
using Microsoft.AspNetCore.Components.Web;

namespace ElneRa.Tests;

public class HomeTests : KdsTestContext
{
    /// <summary>
    /// A station whose name holds characters that a query string reserves.
    /// </summary>
    private const string BarAndGrill = "Bar & Grill";

    public HomeTests() => Server.Services.GetRequiredService<StationCatalog>().Stations.Add(new StationDto { StationAlias = BarAndGrill });

    private string OpenedStation() => QueryHelpers.ParseQuery(new Uri(Nav.Uri).Query)["station"]!;

    [Fact]
    public async Task ClickingAStationSavesItAndOpensItsOrders()
    {
        var cut = Render<Home>();
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll("button").Count));

        await cut.FindAll("button").Single(b => b.TextContent == BarAndGrill).ClickAsync(new MouseEventArgs());

        Assert.Equal(["selectedStation", BarAndGrill], JSInterop.VerifyInvoke("localStorage.setItem").Arguments);
        Assert.StartsWith(Nav.BaseUri + "orders?", Nav.Uri);
        Assert.Equal(BarAndGrill, OpenedStation());
    }

    [Fact]
    public void SavedStationStillListedOpensItsOrdersDirectly()
    {
        JSInterop.Setup<string?>("localStorage.getItem", "selectedStation").SetResult(BarAndGrill);

        Render<Home>();

        Assert.True(SpinWait.SpinUntil(() => Nav.Uri.StartsWith(Nav.BaseUri + "orders?"), 5000));
        Assert.Equal(BarAndGrill, OpenedStation());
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
