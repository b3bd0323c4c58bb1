// Part of the order server stand-in: orders and station layouts kept in memory.
using ElneRa.Shared;

namespace KdsServer;

/// <summary>
/// The stand-in's own shape of the app's StationLayoutConfig.
/// </summary>
public record LayoutConfig(string StationAlias, string LayoutMode);

/// <summary>
/// Orders in memory, safe to use from several requests at once.
/// </summary>
public class OrderStore
{
    private readonly object _gate = new();
    private readonly List<KitchenOrder> _orders = new();
    private readonly Dictionary<string, LayoutConfig> _layouts = new(StringComparer.OrdinalIgnoreCase);

    public List<KitchenOrder> All()
    {
        lock (_gate) return _orders.ToList();
    }

    public void Add(KitchenOrder order)
    {
        if (string.IsNullOrEmpty(order.Id)) order.Id = Guid.NewGuid().ToString();
        lock (_gate) _orders.Add(order);
    }

    /// <summary>
    /// Flips the item's done flag, since the board calls this to undo as well as to mark.
    /// </summary>
    public bool ToggleItem(string orderId, string itemId)
    {
        lock (_gate)
        {
            var item = _orders.FirstOrDefault(o => o.Id == orderId)?.Items.FirstOrDefault(i => i.ItemId == itemId);
            if (item == null) return false;
            item.IsDone = !item.IsDone;
            return true;
        }
    }

    public bool MarkDone(string orderId)
    {
        lock (_gate)
        {
            var order = _orders.FirstOrDefault(o => o.Id == orderId);
            if (order == null) return false;
            order.IsDone = true;
            order.FinishedTime = DateTime.Now;
            return true;
        }
    }

    /// <summary>
    /// Today's finished orders, newest first. A station keeps the orders with an item at it, as
    /// the board filters; none or All keeps them all.
    /// </summary>
    public List<KitchenOrder> FinishedToday(string? station)
    {
        lock (_gate)
        {
            return _orders
                .Where(o => o.IsDone && o.FinishedTime.Date == DateTime.Today)
                .Where(o => string.IsNullOrEmpty(station) || station.Equals("All", StringComparison.OrdinalIgnoreCase)
                    || o.Items.Any(i => i.Station.Equals(station, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(o => o.FinishedTime)
                .ToList();
        }
    }

    public KitchenOrder? LastFinished()
    {
        lock (_gate) return _orders.Where(o => o.IsDone).MaxBy(o => o.FinishedTime);
    }

    public LayoutConfig GetLayout(string alias)
    {
        lock (_gate) return _layouts.TryGetValue(alias, out var config) ? config : new LayoutConfig(alias, "Classic");
    }

    public void SaveLayout(LayoutConfig config)
    {
        lock (_gate) _layouts[config.StationAlias] = config;
    }
}
