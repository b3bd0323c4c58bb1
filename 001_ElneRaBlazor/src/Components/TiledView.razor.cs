/*
 * Lays out order cards that the parent has already arranged into columns. ColumnsData holds one
 * list per column, and each column draws up to two cards in equal rows. Each card becomes an
 * OrderCard that gets the shared urgency settings, the done and view callbacks, and the active
 * order and item ids. It also gets its RenderCard's CSS class and item height limit. OnMeasured
 * and MeasurementCycleId are passed to every card.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRa.Blazor.Dtos;
using ElneRa.Blazor.Models;
using ElneRa.Shared;

namespace ElneRa.Blazor.Components
{
    public class TiledView : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tiled-grid");
            // Columns sets the track count, not ColumnsData.Count. With Columns 4 and three lists,
            // the fourth track stays empty, and extra lists beyond Columns wrap onto a new grid
            // row. minmax(0, 1fr) lets tracks shrink below their content's width so they stay
            // equal.
            __builder.AddAttribute(2, "style", "display: grid; grid-template-columns: repeat(" + global::System.Convert.ToString(Columns) + ", minmax(0, 1fr)); gap: 8px;");
            foreach (var colCards in ColumnsData)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "tiled-column");
                // Each column has two equal rows, and min-height: 0 lets a card shrink to fit its
                // row instead of growing past it.
                __builder.AddAttribute(5, "style", "display: grid; grid-template-rows: 1fr 1fr; height: 100%; min-height: 0; gap: 8px;");
                // Only a column's first two cards are drawn. Any later entry is ignored, and a
                // column with one card leaves its second row empty.
                for (int i = 0; i < 2; i++)
                {
                    var card = i < colCards.Count ? colCards[i] : null;
                    if (card != null)
                    {
                        __builder.OpenElement(6, "div");
                        __builder.AddAttribute(7, "class", "card bg-light " + (card.Half == "Bottom" ? "continuation" : ""));
                        __builder.AddAttribute(8, "style", "height: 100%; min-height: 0;");
                        // The key ties each OrderCard instance to one order and half, so cards
                        // that move between columns keep their own component. The Top and Bottom
                        // cards of one order get different keys, and keys must not repeat within a
                        // column.
                        __builder.SetKey(card.Order.Id + "-" + card.Half);
                        __builder.OpenComponent<OrderCard>(9);
                        __builder.AddComponentParameter(10, "Order", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::ElneRa.Shared.KitchenOrder>(card.Order));
                        __builder.AddComponentParameter(11, "UrgencyConfig", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::ElneRa.Blazor.Dtos.UrgencyConfigDto>(UrgencyConfig));
                        __builder.AddComponentParameter(12, "OnItemDone", (object)(OnItemDone));
                        __builder.AddComponentParameter(13, "OnOrderDone", (object)(OnOrderDone));
                        __builder.AddComponentParameter(14, "OnViewOrder", (object)(OnViewOrder));
                        // RenderHalf is Full for every card here, whatever its Half value.
                        __builder.AddComponentParameter(15, "RenderHalf", (object)"Full");
                        // Forwards the parent's OnMeasured so each card can report an order id
                        // with item indices.
                        __builder.AddComponentParameter(16, "OnMeasured", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<(string orderId, int[] itemIndices)>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(string orderId, int[] itemIndices)>(this, OnMeasured)));
                        __builder.AddComponentParameter(17, "MeasurementCycleId", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Int32>(MeasurementCycleId));
                        __builder.AddComponentParameter(18, "CssClass", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(card.CssClass));
                        __builder.AddComponentParameter(19, "ItemsMaxHeightPx", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::System.Int32>>(card.ItemsMaxHeightPx));
                        __builder.AddComponentParameter(20, "ActiveOrderId", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(ActiveOrderId));
                        __builder.AddComponentParameter(21, "ActiveItemId", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(ActiveItemId));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        [Parameter] public UrgencyConfigDto UrgencyConfig { get; set; } = default!;
        [Parameter] public Func<string, int, string, Task> OnItemDone { get; set; } = default!;
        [Parameter] public Func<string, Task> OnOrderDone { get; set; } = default!;
        [Parameter] public Func<string, Task> OnViewOrder { get; set; } = default!;
        [Parameter] public int MeasurementCycleId { get; set; } = default!;
        [Parameter] public EventCallback<(string orderId, int[] itemIndices)> OnMeasured { get; set; }
        /// <summary>
        /// Gives 4 grid tracks when the parent passes no value.
        /// </summary>
        [Parameter] public int Columns { get; set; } = 4;
        [Parameter] public List<List<RenderCard>> ColumnsData { get; set; } = new();

        [Parameter] public string ActiveOrderId { get; set; } = "";
        [Parameter] public string ActiveItemId { get; set; } = "";
    }
}
