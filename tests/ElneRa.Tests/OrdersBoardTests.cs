using System.Reflection;
using Bunit;
using ElneRa.Blazor.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using ElneRa.Blazor.Components.Pages;
using ElneRa.Shared;
using Microsoft.AspNetCore.Components.Web;

namespace ElneRa.Tests;

public class OrdersBoardTests : KdsTestContext
{
    /// <summary>
    /// Opens the board for a station once the hub client is connected, as a board open for a
    /// while is.
    /// </summary>
    private IRenderedComponent<Orders> RenderBoard(string station, int expectedOrders, string layout = "Classic",
        int columns = 4, int[]? itemHeights = null, double fontScale = 1.0, bool onlyFirstCardReports = false)
    {
        var reports = 0;
        JSInterop.Setup<double>("getFontScale").SetResult(fontScale);
        JSInterop.Setup<int>("getColumnsForWidth", _ => true).SetResult(columns);
        JSInterop.Setup<int[]>("measureOrderItemHeightsWithin", _ => !onlyFirstCardReports || Interlocked.Increment(ref reports) == 1)
            .SetResult(itemHeights ?? [40, 40]);
        JSInterop.Setup<string>("getLayoutConfig").SetResult(layout);
        Nav.Open("orders?station=" + station);
        var cut = Render<Orders>();
        cut.WaitForAssertion(() => Assert.Equal(expectedOrders.ToString(), cut.Find(".sidebar .badge").TextContent));
        cut.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["getGridCellHeight"]));
        var hub = typeof(OrderHubClient).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(Services.GetRequiredService<OrderHubClient>()) as HubConnection;
        Assert.True(SpinWait.SpinUntil(() => hub!.State == HubConnectionState.Connected, 10000));
        return cut;
    }

    private static void Press(IRenderedComponent<Orders> cut, string key) =>
        cut.InvokeAsync(() => cut.Find("#main-card-wrapper").KeyDown(new KeyboardEventArgs { Key = key })).Wait();

    /// <summary>
    /// Finds and clicks on the renderer's thread, so no background render comes in between.
    /// </summary>
    private static void Click(IRenderedComponent<Orders> cut, string selector, int index = 0) =>
        cut.InvokeAsync(() => cut.FindAll(selector)[index].Click()).Wait();

    private static List<string> Tickets(IRenderedComponent<Orders> cut) =>
        cut.FindAll(".order-card-content .float-end.fs-4").Select(e => e.TextContent[e.TextContent.IndexOf('#')..]).ToList();

    private async Task<bool> ServerItemDone(KitchenOrder order, int index) =>
        (await ServerOrders()).Single(o => o.Id == order.Id).Items[index].IsDone;

    [Fact]
    public async Task ShowsTheStationsUndoneOrdersAsCards()
    {
        var order = await PostOrder(new KitchenOrder
        {
            TicketNumber = 12, CustomerName = "Ana", Table = "T4", TakenBy = "Sam", OrderType = "Dine In", Note = "Nut allergy",
            Items =
            [
                new() { ItemName = "Ribeye", Quantity = 2, Station = "Entrees", Modifiers = ["Medium rare"] },
                new() { ItemName = "Soup", Quantity = 1, Station = "Entrees", Status = KitchenItemStatus.Voided },
                new() { ItemName = "Mojito", Quantity = 1, Station = "Bar" }
            ]
        });
        await PostOrder(13, ("Burger", "Grill"));
        await Finish(await PostOrder(14, ("Salmon", "Entrees")));

        var cut = RenderBoard("entrees", 1);

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".order-card-content")));
        var card = cut.Find(".order-card-content");
        Assert.Equal(["#12"], Tickets(cut));
        Assert.Equal("1", card.QuerySelector(".badge.rounded-pill")!.TextContent);
        Assert.Contains("New (00:0", card.QuerySelector(".urgency-badge")!.TextContent);
        Assert.Contains("background-color:#28a745", card.QuerySelector(".urgency-badge")!.GetAttribute("style"));
        Assert.Equal("Items: 4", card.QuerySelector(".urgency-badge .badge")!.TextContent);
        foreach (var text in new[] { "Ana", "T4", "Sam", "Dine In", "Nut allergy", "2 Ribeye", "Medium rare", "VOID" })
            Assert.Contains(text, card.TextContent);
        Assert.True(cut.Find($"#item-{order.Items[1].ItemId} input").HasAttribute("disabled"));
    }

    [Fact]
    public async Task NewOrderAppearsWithoutReloadAndPlaysTheSoundUnlessMuted()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        var cut = RenderBoard("All", 1);

        await PostOrder(13, ("Burger", "Grill"));

        cut.WaitForAssertion(() => Assert.Equal(["#12", "#13"], Tickets(cut)));
        Assert.Equal("default.wav", JSInterop.VerifyInvoke("playStationSound").Arguments[0]);

        Click(cut, ".sidebar button", 4);
        await PostOrder(14, ("Salad", "Grill"));

        cut.WaitForAssertion(() => Assert.Equal(3, Tickets(cut).Count));
        JSInterop.VerifyInvoke("playStationSound", calledTimes: 1);
    }

    [Fact]
    public async Task CheckboxMarksAnItemAndSpaceUndoesIt()
    {
        var order = await PostOrder(12, ("Ribeye", "Entrees"), ("Fries", "Entrees"));
        var cut = RenderBoard("All", 1);

        cut.InvokeAsync(() => cut.Find($"#item-{order.Items[0].ItemId} input").Change(true)).Wait();
        cut.WaitForAssertion(async () => Assert.True(await ServerItemDone(order, 0)));

        Press(cut, "1");
        Press(cut, " ");
        cut.WaitForAssertion(async () => Assert.False(await ServerItemDone(order, 0)));
    }

    [Fact]
    public async Task ClickingTheUrgencyBadgeFinishesTheOrderAndReplyOpensIt()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        await PostOrder(13, ("Burger", "Grill"));
        var cut = RenderBoard("All", 2);

        cut.InvokeAsync(() => cut.Find(".urgency-badge").ParentElement!.Click()).Wait();

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".done-overlay")));
        Assert.True((await ServerOrders()).Single(o => o.TicketNumber == 12).IsDone);
        cut.WaitForAssertion(() => Assert.Equal(["#13"], Tickets(cut)));

        Click(cut, ".sidebar button", 1);
        Assert.Contains("#12", cut.Find(".modal").TextContent);
    }

    [Fact]
    public async Task OrderFinishedWhileTheServersUpdateArrivesFirstStillShowsDoneAndReplyOpensIt()
    {
        var release = new TaskCompletionSource();
        FinishAnswersHeldUntil = release.Task;
        await PostOrder(12, ("Ribeye", "Entrees"));
        await PostOrder(13, ("Burger", "Grill"));
        var cut = RenderBoard("All", 2);

        await cut.InvokeAsync(() => cut.Find(".urgency-badge").ParentElement!.Click());
        // The board has reloaded on the server's update while its own request waits.
        cut.WaitForAssertion(() => Assert.True(Tickets(cut).Count == 1 || cut.FindAll(".done-overlay").Count == 1));
        release.SetResult();

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".done-overlay")));
        cut.WaitForAssertion(() => Assert.Equal(["#13"], Tickets(cut)));
        Click(cut, ".sidebar button", 1);
        Assert.Contains("#12", cut.Find(".modal").TextContent);
    }

    [Fact]
    public async Task EnterFinishesTheSelectedCard()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        await PostOrder(13, ("Burger", "Grill"));
        var cut = RenderBoard("All", 2);

        Press(cut, "2");
        Assert.Contains("bg-danger", cut.FindAll(".order-card-content")[1].ClassName);
        Press(cut, "Enter");

        cut.WaitForAssertion(() => Assert.Equal(["#12"], Tickets(cut)));
        Assert.True((await ServerOrders()).Single(o => o.TicketNumber == 13).IsDone);
    }

    [Fact]
    public async Task KeysMoveTheItemCursorAndOpenAndCloseTheOrder()
    {
        var order = await PostOrder(12, ("Ribeye", "Entrees"), ("Fries", "Entrees"), ("Salad", "Entrees"));
        var cut = RenderBoard("All", 1);
        string Active() => cut.Find(".order-item.active").Id!;

        Press(cut, "1");
        Assert.Equal("item-" + order.Items[0].ItemId, Active());
        Press(cut, "ArrowDown");
        Assert.Equal("item-" + order.Items[1].ItemId, Active());
        Press(cut, "ArrowUp");
        Press(cut, "ArrowUp");
        Assert.Equal("item-" + order.Items[2].ItemId, Active());
        Press(cut, "ArrowDown");
        Assert.Equal("item-" + order.Items[0].ItemId, Active());

        Press(cut, "*");
        Assert.Contains("#12", cut.Find(".modal").TextContent);
        Press(cut, "Backspace");
        Assert.Empty(cut.FindAll(".modal"));
    }

    [Fact]
    public async Task SpaceLeavesADelayedItemAndKeepsTheCursor()
    {
        var order = await PostOrder(new KitchenOrder
        {
            TicketNumber = 12,
            Items = [new() { ItemName = "Cake", Station = "Entrees", Status = KitchenItemStatus.Delayed }, new() { ItemName = "Tea", Station = "Entrees" }]
        });
        var cut = RenderBoard("All", 1);

        Press(cut, "1");
        Press(cut, " ");

        Assert.Equal("item-" + order.Items[0].ItemId, cut.Find(".order-item.active").Id);
        Assert.False(await ServerItemDone(order, 0));
    }

    [Fact]
    public async Task PagerAndPageKeysChangePage()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        await PostOrder(13, ("Burger", "Grill"));
        var cut = RenderBoard("All", 2, columns: 1);
        string PageText() => cut.Find(".pager-center span").TextContent;

        cut.WaitForAssertion(() => Assert.Equal("Page 1 of 2", PageText()));
        Click(cut, ".pager-center button", 1);
        Assert.Equal("Page 2 of 2", PageText());
        Assert.Equal(["#13"], Tickets(cut));
        Press(cut, "PageUp");
        Assert.Equal("Page 1 of 2", PageText());
        Press(cut, "ArrowRight");
        Assert.Equal("Page 2 of 2", PageText());
    }

    [Fact]
    public async Task LayoutToggleSwitchesBetweenTiledAndClassic()
    {
        for (var ticket = 12; ticket < 15; ticket++) await PostOrder(ticket, ("Ribeye", "Entrees"));
        var cut = RenderBoard("All", 3, layout: "Tiled", columns: 2);

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".tiled-column")[0].QuerySelectorAll(".order-card-content").Length));
        Assert.Single(cut.FindAll(".tiled-column")[1].QuerySelectorAll(".order-card-content"));

        Click(cut, ".sidebar button", 3);

        Assert.Equal("Classic", JSInterop.VerifyInvoke("setLayoutConfig").Arguments[0]);
        cut.WaitForAssertion(() => Assert.Equal(2, cut.Find(".classic-grid").Children.Length));

        // From Classic's last page, Tiled's larger page holds every card on page 1.
        Click(cut, ".pager-center button", 1);
        Click(cut, ".sidebar button", 3);
        cut.WaitForAssertion(() => Assert.Equal(3, Tickets(cut).Count));
        Assert.Equal("Page 1 of 1", cut.Find(".pager-center span").TextContent);
    }

    [Fact]
    public async Task TallOrderSplitsIntoTopAndContinuationCardsThatPageAsCards()
    {
        await PostOrder(12, ("Soup", "Entrees"));
        await PostOrder(13, ("A", "Entrees"), ("B", "Entrees"), ("C", "Entrees"), ("D", "Entrees"));
        await PostOrder(14, ("Tea", "Bar"));
        JSInterop.Setup<double>("getGridCellHeight").SetResult(450);

        // A 300 px budget, (450 - 50) * 0.75: items of 150 px fit two to a card.
        var cut = RenderBoard("All", 3, columns: 3, itemHeights: [150, 150, 150, 150]);

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".continuation")));
        Assert.Equal(["#12", "#13"], Tickets(cut));
        Assert.Equal(["1", "2"], cut.FindAll(".badge.rounded-pill").Select(b => b.TextContent));
        Assert.Equal(2, cut.FindAll(".continuation .order-item").Count);
        Assert.Equal("Page 1 of 2", cut.Find(".pager-center span").TextContent);
        Click(cut, ".pager-center button", 1);
        cut.WaitForAssertion(() => Assert.Equal(["#14"], Tickets(cut)));
        Click(cut, ".badge.rounded-pill");
        Assert.Contains("#14", cut.Find(".modal").TextContent);
    }

    [Fact]
    public async Task TallOrderOnTheBoardWhenItOpensStaysSplitWhenTheBrowserAnswersLate()
    {
        await PostOrder(13, ("A", "Entrees"), ("B", "Entrees"), ("C", "Entrees"), ("D", "Entrees"));
        JSInterop.Setup<double>("getGridCellHeight").SetResult(450);
        JSInterop.Setup<int>("getColumnsForWidth", _ => true).SetResult(4);
        JSInterop.Setup<int[]>("measureOrderItemHeightsWithin", _ => true).SetResult([150, 150, 150, 150]);
        // Unanswered until the measurement pass has split the order, as a slow browser would.
        var layout = JSInterop.Setup<string>("getLayoutConfig");
        Nav.Open("orders?station=All");

        var cut = Render<Orders>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".continuation")));
        await cut.InvokeAsync(() => layout.SetResult("Classic"));
        // Queued behind the rest of the first render's work, so it runs once that has rendered.
        await cut.InvokeAsync(() => { });

        Assert.Single(cut.FindAll(".continuation"));
    }

    [Fact]
    public async Task OrdersThatReportNoHeightsSplitByTheAverageItemHeight()
    {
        await PostOrder(12, ("Soup", "Entrees"), ("Tea", "Entrees"));
        await PostOrder(13, ("A", "Entrees"), ("B", "Entrees"), ("C", "Entrees"), ("D", "Entrees"));
        JSInterop.Setup<double>("getGridCellHeight").SetResult(450);

        var cut = RenderBoard("All", 2, itemHeights: [150, 150], onlyFirstCardReports: true);

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".continuation .order-item").Count));
        Assert.Equal(["#12", "#13"], Tickets(cut));
    }

    [Fact]
    public async Task ZoomStepsBetweenPointEightAndOnePointEightAndColumnsFollowTheBrowser()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        var cut = RenderBoard("All", 1, fontScale: 0.9);
        string Scale() => cut.Find(".pager-right span").TextContent;

        Click(cut, ".pager-right button", 0);
        Click(cut, ".pager-right button", 0);
        Assert.Equal("0.8 ×", Scale());
        for (var i = 0; i < 12; i++) Click(cut, ".pager-right button", 1);
        Assert.Equal("1.8 ×", Scale());
        Assert.Equal(1.8, JSInterop.Invocations["setFontScale"].Last().Arguments[0]);

        await cut.InvokeAsync(() => cut.Instance.OnFontScaleChangedFromJs(2));
        Assert.Contains("repeat(2,", cut.Find(".classic-grid").GetAttribute("style"));
    }

    [Fact]
    public async Task SidebarButtonsForgetTheStationMuteOpenRecallAndHelp()
    {
        await PostOrder(12, ("Ribeye", "Entrees"));
        var cut = RenderBoard("Entrees", 1);
        Click(cut, ".sidebar button", 4);
        Assert.Equal("VolumeUpFill", cut.FindAll(".sidebar button")[4].QuerySelector("svg")!.GetAttribute("data-icon"));
        Click(cut, ".sidebar button", 7);
        Assert.Contains("Finish the selected order", cut.Find(".modal").TextContent);
        Click(cut, ".modal .btn-close");
        Assert.Empty(cut.FindAll(".modal"));

        Click(cut, ".sidebar button", 2);
        Assert.EndsWith("/recall-orders?station=Entrees", Nav.Uri);
        Click(cut, ".sidebar button", 0);
        Assert.Equal("selectedStation", JSInterop.VerifyInvoke("localStorage.removeItem").Arguments[0]);
        Assert.Equal(Nav.BaseUri, Nav.Uri);
    }

    [Fact]
    public async Task PositionBadgeOpensTheOrderWhereItemsCanStillBeMarked()
    {
        var order = await PostOrder(12, ("Ribeye", "Entrees"), ("Fries", "Entrees"));
        var cut = RenderBoard("All", 1);

        Click(cut, ".badge.rounded-pill");
        Assert.DoesNotContain("currentSelectedCard", cut.Find(".modal .order-card-content").ClassName);
        cut.InvokeAsync(() => cut.Find($".modal #item-{order.Items[1].ItemId} input").Change(true)).Wait();

        cut.WaitForAssertion(async () => Assert.True(await ServerItemDone(order, 1)));
    }
}
