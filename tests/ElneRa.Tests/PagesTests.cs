/*
 * Renders pages and components with bUnit and checks their visible markup, JS interop calls and
 * API state. The layout editor test saves an edit and reads it back through the API. The font
 * slider test reads the recorded setFontScale calls, first under the default culture and then
 * under a comma-decimal one. The other tests cover routing to an unknown address, per-section
 * paging in the split view and the urgency badge's level choice, including when it is disabled.
 */
using System.Globalization;
using System.Net.Http.Json;
using Bunit;
using ElneRa.Blazor;
using ElneRa.Blazor.Components;
using ElneRa.Blazor.Components.Pages;
using ElneRa.Blazor.Dtos;
using ElneRa.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ElneRa.Tests;

public class PagesTests : KdsTestContext
{
    [Fact]
    public async Task LayoutEditorLoadsEntreesAndSaveStoresTheEdit()
    {
        var cut = Render<StationLayoutConfigEditor>();
        // The editor loads its config asynchronously, so WaitForAssertion retries until the text
        // input holds the loaded alias instead of failing on the first render.
        cut.WaitForAssertion(() => Assert.Equal("Entrees", cut.Find(".input-text").GetAttribute("value")));
        Assert.Equal("Classic", cut.Find(".input-select").GetAttribute("value"));

        await cut.Find(".input-select").ChangeAsync(new ChangeEventArgs { Value = "Tiled" });
        await cut.Find(".btn-save").ClickAsync(new MouseEventArgs());

        // Reading the config back from the API, not the form, proves the save reached storage
        // rather than only changing component state.
        var saved = await Api.GetFromJsonAsync<StationLayoutConfig>("api/stations/config?alias=Entrees");
        Assert.Equal("Tiled", saved!.LayoutMode);
    }

    [Fact]
    public async Task FontScaleSliderSetsTheScale()
    {
        var cut = Render<FontScaleTest>();

        await cut.Find("input[type=range]").InputAsync(new ChangeEventArgs { Value = "1.3" });

        // The input event sends the string "1.3" but the interop argument must equal the double
        // 1.3, so the component parses before calling JS.
        Assert.Equal(1.3, JSInterop.Invocations["setFontScale"].Last().Arguments[0]);
        Assert.Equal("1.3 ×", cut.Find("span").TextContent);

        // A comma-decimal server culture: the slider still sends and is given dot decimals.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        await cut.Find("input[type=range]").InputAsync(new ChangeEventArgs { Value = "1.2" });
        Assert.Equal(1.2, JSInterop.Invocations["setFontScale"].Last().Arguments[0]);
        // The value attribute must read "1.2", not "1,2", even though the current culture now
        // formats decimals with a comma.
        Assert.Equal("1.2", cut.Find("input[type=range]").GetAttribute("value"));
    }

    [Fact]
    public void UnknownAddressShowsNotFound()
    {
        Nav.Open("no/such/page");

        var cut = Render<Routes>();

        Assert.Contains("Not Found", cut.Find("h3").TextContent);
    }

    [Fact]
    public async Task SplitViewShowsEachMappedSectionPaged()
    {
        // Stubbing the column query at one column fixes the page size: the three Dine In orders
        // show as two cards on page 1 and one on page 2.
        JSInterop.Setup<int>("getColumnsForWidth", _ => true).SetResult(1);
        // Tickets are index plus one, so Dine In is 1 to 3, Take Out is 4 and Delivery is 5;
        // Delivery has no position mapping, so ticket 5 must never render.
        var orders = new[] { "Dine In", "Dine In", "Dine In", "Take Out", "Delivery" }
            .Select((type, i) => new KitchenOrder { TicketNumber = i + 1, OrderType = type, Items = [new() { ItemName = "Tea" }] })
            .ToList();

        var cut = Render<SplitView>(p => p
            .Add(v => v.Orders, orders)
            .Add(v => v.OrderTypePositions, new() { ["Dine In"] = "Top", ["Take Out"] = "Bottom" }));

        cut.WaitForAssertion(() => Assert.Equal("Page 1 of 2", cut.Find(".split-section .pager span").TextContent));
        var sections = cut.FindAll(".split-section");
        Assert.Equal(["Top Orders", "Bottom Orders"], sections.Select(s => s.QuerySelector("h4")!.TextContent));
        Assert.Equal(2, sections[0].QuerySelectorAll(".split-card").Length);
        // The second pager button in the Top section moves it to page 2, which holds the single
        // remaining Dine In card.
        await cut.FindAll(".split-section")[0].QuerySelectorAll(".pager button")[1].ClickAsync(new MouseEventArgs());
        Assert.Single(cut.FindAll(".split-section")[0].QuerySelectorAll(".split-card"));
        Assert.DoesNotContain("#5", cut.Markup);

        // A finished order shrinks the section to one page while its last page is shown.
        cut.Render(p => p.Add(v => v.Orders, orders.Skip(1).ToList()));
        Assert.Equal("Page 1 of 1", cut.Find(".split-section .pager span").TextContent);
        Assert.Equal(2, cut.FindAll(".split-section")[0].QuerySelectorAll(".split-card").Length);
    }

    [Fact]
    public void UrgencyBadgeTakesTheFirstLevelTheElapsedTimeFitsAndFallsBackPastTheLast()
    {
        var config = new UrgencyConfigDto
        {
            DefaultColor = "#111111",
            Levels = [new() { MaxMinutes = 5, Label = "New", Color = "#00ff00" }, new() { MaxMinutes = 10, Label = "Late", Color = "#ff0000" }]
        };
        // Each call renders a fresh badge against the shared config, so the later IsEnabled change
        // applies to the next render.
        IRenderedComponent<UrgencyBadge> Badge(TimeSpan age) => Render<UrgencyBadge>(p => p
            .Add(b => b.Order, new KitchenOrder { TimePlaced = DateTime.Now - age })
            .Add(b => b.Config, config)
            .Add(b => b.TotalItems, 3));

        var late = Badge(TimeSpan.FromMinutes(7)).Find(".urgency-badge");
        // Seven minutes exceeds the 5-minute level but fits the 10-minute one, so Late and its
        // color win; matching only "07:0" tolerates seconds passing during the test.
        Assert.Contains("Late (07:0", late.TextContent);
        Assert.Contains("background-color:#ff0000", late.GetAttribute("style"));

        // One hour, 15 minutes and 5 seconds is 75 minutes, past the last level, so the label
        // falls back to Unknown with DefaultColor, and minutes are not wrapped into hours.
        var past = Badge(new TimeSpan(1, 15, 5)).Find(".urgency-badge");
        Assert.Contains("Unknown (75:0", past.TextContent);
        Assert.Contains("background-color:#111111", past.GetAttribute("style"));

        config.IsEnabled = false;
        // A disabled config renders no markup at all.
        Assert.Empty(Badge(TimeSpan.Zero).Markup);
    }
}
