/*
 * Declares kitchen order storage to list, add, update and mark orders done by ID, with a change
 * event.
 */
using ElneRa.Shared;

namespace ElneRa.Blazor.Services;

public interface IOrderService
{
    event EventHandler? OrdersChanged;

    List<KitchenOrder> GetOrders();

    void AddOrder(KitchenOrder order);

    void UpdateOrder(KitchenOrder order);

    void MarkOrderDone(string orderId);
}
