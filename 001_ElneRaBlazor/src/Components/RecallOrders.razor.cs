/*
 * Loads recalled kitchen orders once, optionally filtered by the station query value, then pages
 * them in memory. NextPage and PrevPage keep CurrentPage within 1..TotalPages and refill
 * PagedOrders from the cached list. ShowDetails and CloseModal set and clear the selected order.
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
    public partial class RecallOrders
    {
        [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;
        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private HttpClient Http { get; set; } = null!;
        private List<KitchenOrder> DoneOrders;
        private KitchenOrder SelectedOrder;

        [SupplyParameterFromQuery]
        [Parameter]
        public string Station { get; set; }
        protected override async Task OnInitializedAsync()
        {
            // Station is URL-escaped; a null or empty Station requests the unfiltered list. The
            // leading slash makes the path resolve from the host root, not under BaseUri's path.
            var url = new Uri(new Uri(NavManager.BaseUri),string.IsNullOrEmpty(Station) ? $"/api/orders/recall" : $"/api/orders/recall?station={Uri.EscapeDataString(Station)}");
            DoneOrders = await Http.GetFromJsonAsync<List<KitchenOrder>>(url);
            // Example: 23 orders give Ceiling(2.3) = 3 pages; an empty list gives 0, so NextPage
            // never advances.
            TotalPages = (int)Math.Ceiling((double)DoneOrders.Count / PageSize);
            LoadPage();
        }
        private List<KitchenOrder> PagedOrders = new();
        private int CurrentPage = 1;
        private int PageSize = 10;   
        private int TotalPages = 1;
        private void LoadPage()
        {
            // Pages are 1-based: page 3 skips 20 orders and returns the remaining 3 of 23.
            PagedOrders = DoneOrders
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }

        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                LoadPage();
            }
        }

        private void PrevPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                LoadPage();
            }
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
