using ElneRa.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;

namespace ElneRa.Blazor.Services;

/// <summary>
/// SignalR client of the order server's hub, at the app's own address. Raises OrdersUpdated when
/// the server reports a change to the orders, and reconnects on its own after a drop.
/// </summary>
public class OrderHubClient : IAsyncDisposable
{
    private readonly HubConnection _connection;

    public event EventHandler? OrdersUpdated;

    public OrderHubClient(NavigationManager navManager)
    {
        _connection = new HubConnectionBuilder()
            .WithUrl(navManager.ToAbsoluteUri(HubEndpoints.OrderHubPath))
            .WithAutomaticReconnect()
            .Build();
        _connection.On(HubEndpoints.OrdersUpdatedMethod, () => OrdersUpdated?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    /// Connects once; later calls while connected do nothing.
    /// </summary>
    public async Task StartAsync()
    {
        if (_connection.State == HubConnectionState.Disconnected)
            await _connection.StartAsync();
    }

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}
