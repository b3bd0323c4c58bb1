/*
 * Seeds orders through the API, renders the recall pages with bUnit, then drives paging, the order
 * modal and navigation back to the order list.
 */
using Bunit;
using ElneRa.Blazor.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ElneRa.Tests;

public class RecallTests : KdsTestContext
{
    [Fact]
    public async Task RecallListsTodaysFinishedOrdersTenAPageAndOpensOne()
    {
        // Twelve finished Entrees orders fill page 1 with ten rows and page 2 with two; ticket 99
        // stays unfinished and must not be listed.
        for (var ticket = 1; ticket <= 12; ticket++) await Finish(await PostOrder(ticket, ("Ribeye", "Entrees")));
        await PostOrder(99, ("Burger", "Grill"));
        Nav.Open("recall-orders?station=All");

        var cut = Render<RecallOrders>();

        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count));
        Assert.Contains("Page 1 of 2", cut.Find(".pagination").TextContent);
        await cut.FindAll(".page-link")[2].ClickAsync(new MouseEventArgs());
        Assert.Equal(2, cut.FindAll("tbody tr").Count);
        Assert.Contains("Page 2 of 2", cut.Find(".pagination").TextContent);

        // The first row on page 2 is ticket 2, which implies newest-first ordering.
        await cut.Find("tbody button").ClickAsync(new MouseEventArgs());
        Assert.Contains("#2", cut.Find(".modal").TextContent);
        await cut.Find(".modal .btn-close").ClickAsync(new MouseEventArgs());
        Assert.Empty(cut.FindAll(".modal"));

        await cut.Find("button.btn-secondary").ClickAsync(new MouseEventArgs());
        Assert.EndsWith("/orders?station=All", Nav.Uri);
    }

    [Fact]
    public async Task RecallLastOrderOpensTheLastFinishedOrder()
    {
        // Both orders are finished on different stations; the last one, ticket 13, is what the
        // page must open.
        await Finish(await PostOrder(12, ("Ribeye", "Entrees")));
        await Finish(await PostOrder(13, ("Burger", "Grill")));

        var cut = Render<RecallLastOrder>();

        cut.WaitForAssertion(() => cut.Find("button.btn-primary"));
        await cut.Find("button.btn-primary").ClickAsync(new MouseEventArgs());
        Assert.Contains("#13", cut.Find(".modal").TextContent);
        Assert.Single(cut.FindAll(".modal .done-overlay-light"));
    }
}
