/*
 * Shows kitchen orders in two sections, Top and then Bottom, each with its own pager.
 * OrderTypePositions maps an order's OrderType to a section name. On each render the loop filters
 * Orders for each section, slices out the current page and hands each order to an OrderCard,
 * together with the shared urgency settings and done callbacks. The page size comes from a column
 * count that JavaScript supplies after the first render. PageIndex keeps one page number per
 * section across renders and changes only through the Prev and Next buttons and the clamp in the
 * render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRa.Blazor.Dtos;
using ElneRa.Shared;

namespace ElneRa.Blazor.Components
{
    public class SplitView : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            var positions = new[] { "Top", "Bottom" };
            for (int __i = 0; __i < positions.Length; __i++)
            {
                var position = positions[__i];

                // An order whose OrderType is missing from the map, or maps to anything other than
                // exactly Top or Bottom, appears in neither section. The comparison is
                // case-sensitive.
                var group = Orders.Where(o =>
                    OrderTypePositions.TryGetValue(o.OrderType, out var pos) && pos == position).ToList();

                // Page indexes are kept per section, so Top and Bottom page independently. With 3
                // columns, PageSize is 6, and page 2 (index 1) shows items 6 to 11. A section that
                // shrank below its stored page is pulled back to its last page.
                PageIndex[position] = Math.Min(PageIndex[position], Math.Max(0, TotalPages(group.Count) - 1));
                // The last page may be partial: 13 orders at PageSize 6 give 3 pages, and page
                // index 2 skips 12 orders and takes the single one left.
                var paginated = group.Skip(PageIndex[position] * PageSize).Take(PageSize).ToList();

                // An empty section renders nothing, not even its heading or pager.
                if (group.Count > 0)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "split-section");
                    __builder.OpenElement(2, "h4");
                    __builder.AddContent(3, position);
                    __builder.AddContent(4, " Orders");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(5, "\r\n            ");
                    __builder.OpenElement(6, "div");
                    __builder.AddAttribute(7, "class", "split-grid");

                    foreach (var order in paginated)
                    {
                        __builder.OpenElement(8, "div");
                        __builder.AddAttribute(9, "class", "split-card");
                        __builder.OpenComponent<OrderCard>(10);
                        __builder.AddComponentParameter(11, "Order", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::ElneRa.Shared.KitchenOrder>(order));
                        __builder.AddComponentParameter(12, "UrgencyConfig", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::ElneRa.Blazor.Dtos.UrgencyConfigDto>(UrgencyConfig));
                        __builder.AddComponentParameter(13, "OnItemDone", (object)OnItemDone);
                        __builder.AddComponentParameter(14, "OnOrderDone", (object)OnOrderDone);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                    __builder.AddMarkupContent(15, "\r\n\r\n            ");
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "pager");
                    __builder.OpenElement(18, "button");
                    // position is declared inside the loop, so each button's lambda captures its
                    // own section name rather than the last one.
                    __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Action)(() => PrevPage(position))));
                    __builder.AddAttribute(20, "disabled", PageIndex[position] == 0);
                    __builder.AddContent(21, "Prev");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(22, "\r\n                ");
                    __builder.OpenElement(23, "span");
                    __builder.AddContent(24, "Page ");
                    __builder.AddContent(25, PageIndex[position] + 1);
                    __builder.AddContent(26, " of ");
                    __builder.AddContent(27, TotalPages(group.Count));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(28, "\r\n                ");
                    __builder.OpenElement(29, "button");
                    // The count handed to NextPage is the section's size as of this render.
                    __builder.AddAttribute(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (global::System.Action)(() => NextPage(position, group.Count))));
                    __builder.AddAttribute(31, "disabled", (PageIndex[position] >= TotalPages(group.Count) - 1));
                    __builder.AddContent(32, "Next");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
        }

        [Parameter] public UrgencyConfigDto UrgencyConfig { get; set; } = default!;
        [Parameter] public Func<string, int, string, Task> OnItemDone { get; set; } = default!;
        [Parameter] public Func<string, Task> OnOrderDone { get; set; } = default!;
        
        [Inject] private IJSRuntime JS { get; set; } = default!;

        private int _columns = 3; // default until JS gives value
        private int PageSize => _columns * 2;

        /// <summary>
        /// Rounds up so that a partial page counts: 7 orders at PageSize 6 give Ceiling(1.17) = 2
        /// pages. 0 orders give 0 pages, which is why the render clamps with Math.Max(0, ...).
        /// </summary>
        int TotalPages(int count) => (int)Math.Ceiling(count / (double)PageSize);

        /// <summary>
        /// JavaScript interop runs only after the component has rendered, so the first render uses
        /// the default of 3 columns. The page must define getFontScale, setFontScale and
        /// getColumnsForWidth. The scale it reads back is applied and then used to pick the column
        /// count.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                double scale = await JS.InvokeAsync<double>("getFontScale");
                await JS.InvokeVoidAsync("setFontScale", scale);

                int cols = await JS.InvokeAsync<int>("getColumnsForWidth", scale);
                _columns = cols;
                // Needed because _columns changed after rendering and PageSize depends on it. If
                // the page size grows, the render pulls a stored page index back to the new last
                // page.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Advances by one page but stops at index TotalPages(count) - 1. The click's event
        /// callback re-renders the component afterwards.
        /// </summary>
        private void NextPage(string pos, int count)
        {
            if (PageIndex[pos] < TotalPages(count) - 1) PageIndex[pos]++;
        }

        /// <summary>
        /// Steps back one page, never below index 0.
        /// </summary>
        private void PrevPage(string pos)
        {
            if (PageIndex[pos] > 0) PageIndex[pos]--;
        }

        /// <summary>
        /// Filtering happens on each render, so a new list takes effect on the next render.
        /// </summary>
        [Parameter]
        public List<KitchenOrder> Orders { get; set; } = new();

        // Mapping orderType → position
        [Parameter]
        public Dictionary<string, string> OrderTypePositions { get; set; } = new();

        // Track current page index per position
        private Dictionary<string, int> PageIndex = new() { { "Top", 0 }, { "Bottom", 0 } };
    }
}
