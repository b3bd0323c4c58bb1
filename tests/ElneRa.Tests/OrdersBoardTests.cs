using Bunit;
using ElneRa.Blazor.Components.Pages;

namespace ElneRa.Tests;

public class OrdersBoardTests : KdsTestContext
{
    /// <summary>
    /// Opens the board for a station. The saved layout is answered only after the orders have
    /// loaded, as the browser's round trips come after the server's answers.
    /// </summary>
    private IRenderedComponent<Orders> RenderBoard(string station, int expectedOrders, string layout = "Classic", int[]? itemHeights = null)
    {
        JSInterop.Setup<int[]>("measureOrderItemHeightsWithin", _ => true).SetResult(itemHeights ?? [40, 40]);
        var layoutCall = JSInterop.Setup<string>("getLayoutConfig");
        Nav.Open("orders?station=" + station);
        var cut = Render<Orders>();
        cut.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["getLayoutConfig"]));
        cut.WaitForAssertion(() => Assert.Equal(expectedOrders.ToString(), cut.Find(".sidebar .badge").TextContent));
        layoutCall.SetResult(layout);
        return cut;
    }

    [Fact]
    public async Task ShowsTheStationsUndoneOrdersAsCards()
    {
        await PostOrder(12, ("Ribeye", "Entrees"), ("Mojito", "Bar"));
        await PostOrder(13, ("Burger", "Grill"));

        var cut = RenderBoard("entrees", 1);

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".order-card-content")));
        Assert.Contains("#12", cut.Markup);
        Assert.Equal("1", cut.Find(".sidebar .badge").TextContent);
    }
}
