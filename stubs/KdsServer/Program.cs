// Stand-in for the order server, which is another program: it answers the calls the pages make at
// their own address (api/... and the order hub) and, as the front door, forwards every other
// request to the Blazor app with YARP, keeping the original Host header.
using ElneRa.Shared;
using Microsoft.AspNetCore.SignalR;
using Yarp.ReverseProxy.Configuration;

namespace KdsServer;

public static class Program
{
    public static void Main(string[] args) => BuildApp(args).Run();

    /// <summary>
    /// Builds the stand-in. Settings: Urls (its own address), AppAddress (the Blazor app),
    /// StationsFile (stations and urgency levels).
    /// </summary>
    public static WebApplication BuildApp(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        var stationsPath = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["StationsFile"] ?? "stations.json");
        builder.Services.AddSingleton(StationCatalog.Load(stationsPath));
        builder.Services.AddSingleton<OrderStore>();
        builder.Services.AddSignalR();
        builder.Services.AddReverseProxy().LoadFromMemory(
            [new RouteConfig
            {
                RouteId = "app",
                ClusterId = "app",
                Order = int.MaxValue,
                Match = new RouteMatch { Path = "{**catch-all}" },
                Transforms = [new Dictionary<string, string> { ["RequestHeaderOriginalHost"] = "true" }]
            }],
            [new ClusterConfig
            {
                ClusterId = "app",
                Destinations = new Dictionary<string, DestinationConfig>
                {
                    ["app"] = new() { Address = builder.Configuration["AppAddress"] ?? "http://127.0.0.1:5001" }
                }
            }]);

        var app = builder.Build();
        app.UseWebSockets();
        app.MapHub<OrderHub>(HubEndpoints.OrderHubPath);
        MapStations(app);
        MapOrders(app);
        app.MapReverseProxy();
        return app;
    }

    private static void MapStations(WebApplication app)
    {
        app.MapGet("/api/stations", (StationCatalog catalog) => catalog.Stations.Select(s => s.StationAlias));
        app.MapGet("/api/stations/urgency", (string alias, StationCatalog catalog) =>
            catalog.Find(alias) is { } station ? Results.Ok(catalog.UrgencyFor(station)) : Results.NotFound());
        app.MapGet("/api/stations/config", (string alias, OrderStore store) => store.GetLayout(alias));
        app.MapPut("/api/stations/config", (LayoutConfig config, OrderStore store) =>
        {
            store.SaveLayout(config);
            return Results.NoContent();
        });
        app.MapGet("/api/stations/{alias}", (string alias, StationCatalog catalog) =>
            catalog.Find(alias) is { } station ? Results.Ok(station) : Results.NotFound());
    }

    private static void MapOrders(WebApplication app)
    {
        app.MapGet("/api/orders", (OrderStore store) => store.All());
        app.MapPost("/api/orders", async (KitchenOrder order, OrderStore store, IHubContext<OrderHub> hub) =>
        {
            store.Add(order);
            await Notify(hub);
            return Results.Created($"/api/orders/{order.Id}", order);
        });
        app.MapPut("/api/orders/{id}/items/{itemId}/done", async (string id, string itemId, OrderStore store, IHubContext<OrderHub> hub) =>
        {
            if (!store.ToggleItem(id, itemId)) return Results.NotFound();
            await Notify(hub);
            return Results.NoContent();
        });
        app.MapPut("/api/orders/{id}/done", async (string id, OrderStore store, IHubContext<OrderHub> hub) =>
        {
            if (!store.MarkDone(id)) return Results.NotFound();
            await Notify(hub);
            return Results.NoContent();
        });
        app.MapGet("/api/orders/recall", (string? station, OrderStore store) => store.FinishedToday(station));
        app.MapGet("/api/orders/recall/last", (OrderStore store) => Results.Json(store.LastFinished()));
    }

    private static Task Notify(IHubContext<OrderHub> hub) =>
        hub.Clients.All.SendAsync(HubEndpoints.OrdersUpdatedMethod);
}

/// <summary>
/// The hub the pages listen on; the server only sends, clients call nothing.
/// </summary>
public class OrderHub : Hub
{
}
