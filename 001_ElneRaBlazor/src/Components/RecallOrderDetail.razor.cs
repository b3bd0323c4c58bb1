using ElneRa.Blazor.Dtos;
using ElneRa.Shared;
using Microsoft.AspNetCore.Components;

namespace ElneRa.Blazor.Components
{
    /// <summary>
    /// Dialog showing one order as a full card. Without handlers (recall) the card is read-only;
    /// with them (the orders board) its items and the order can still be marked.
    /// </summary>
    public partial class RecallOrderDetail
    {
        [Parameter] public KitchenOrder SelectedOrder { get; set; } = default!;
        [Parameter] public UrgencyConfigDto UrgencyConfig { get; set; }
        [Parameter] public Func<string, int, string, Task> OnItemDone { get; set; }
        [Parameter] public Func<string, Task> OnOrderDone { get; set; }
        [Parameter] public Func<string, Task> OnViewOrder { get; set; }
        [Parameter] public string CssClass { get; set; } = string.Empty;
        [Parameter] public string ActiveOrderId { get; set; } = string.Empty;
        [Parameter] public string ActiveItemId { get; set; } = string.Empty;
        [Parameter] public EventCallback CloseModal { get; set; }
    }
}
