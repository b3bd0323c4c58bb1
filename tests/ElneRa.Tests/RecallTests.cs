using Bunit;
using ElneRa.Blazor.Components;

namespace ElneRa.Tests;

public class RecallTests : KdsTestContext
{
    [Fact]
    public async Task RecallListsTodaysFinishedOrdersTenAPageAndOpensOne()
    {
        for (var ticket = 1; ticket <= 12; ticket++) await Finish(await PostOrder(ticket, ("Ribeye", "Entrees")));
        await PostOrder(99, ("Burger", "Grill"));
        Nav.Open("recall-orders?station=All");

        var cut = Render<RecallOrders>();

        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count));
        Assert.Contains("Page 1 of 2", cut.Find(".pagination").TextContent);
        cut.FindAll(".page-link")[2].Click();
        Assert.Equal(2, cut.FindAll("tbody tr").Count);
        Assert.Contains("Page 2 of 2", cut.Find(".pagination").TextContent);

        cut.Find("tbody button").Click();
        Assert.Contains("#2", cut.Find(".modal").TextContent);
        cut.Find(".modal .btn-close").Click();
        Assert.Empty(cut.FindAll(".modal"));

        cut.Find("button.btn-secondary").Click();
        Assert.EndsWith("/orders?station=All", Nav.Uri);
    }

    [Fact]
    public async Task RecallLastOrderOpensTheLastFinishedOrder()
    {
        await Finish(await PostOrder(12, ("Ribeye", "Entrees")));
        await Finish(await PostOrder(13, ("Burger", "Grill")));

        var cut = Render<RecallLastOrder>();

        cut.WaitForAssertion(() => cut.Find("button.btn-primary").Click());
        Assert.Contains("#13", cut.Find(".modal").TextContent);
        Assert.Single(cut.FindAll(".modal .done-overlay-light"));
    }
}
