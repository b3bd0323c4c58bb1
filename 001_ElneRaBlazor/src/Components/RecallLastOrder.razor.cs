/*
 * Fetches the latest recalled kitchen order once, when the component initializes, and keeps a
 * selected order for a details view. ShowDetails sets the selection and CloseModal resets it to
 * null.
 */
using System.Net.Http.Json;
using BootstrapBlazor.Components;
using ElneRa.Shared;
using ElneRa.Blazor.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ElneRa.Blazor.Resx;

namespace ElneRa.Blazor.Components
{
    public partial class RecallLastOrder
    {
        [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;
        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private HttpClient Http { get; set; } = null!;
        private KitchenOrder LastOrder;
        private KitchenOrder SelectedOrder;
        protected override async Task OnInitializedAsync()
        {
            var url = new Uri(new Uri(NavManager.BaseUri), "api/orders/recall/last");
            // A null response body becomes an empty KitchenOrder.
            LastOrder = await Http.GetFromJsonAsync<KitchenOrder>(url) ?? new KitchenOrder();
        }
        private void ShowDetails(KitchenOrder order)
        {
            SelectedOrder = order;
        }

        private void CloseModal()
        {
            SelectedOrder = null;
        }
    }
}
