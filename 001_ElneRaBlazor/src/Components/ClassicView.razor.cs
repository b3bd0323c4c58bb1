/*
 * Declares what a parent passes to ClassicView: the cards, a column count defaulting to four, the
 * active order and item ids, urgency settings, a measurement cycle id and several callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElneRa.Blazor.Dtos;
using ElneRa.Blazor.Models;
using ElneRa.Shared;

namespace ElneRa.Blazor.Components;

public partial class ClassicView
{
    [Parameter]
    public UrgencyConfigDto UrgencyConfig { get; set; }

    [Parameter]
    public Func<string, int, string, Task> OnItemDone { get; set; }

    [Parameter]
    public Func<string, Task> OnOrderDone { get; set; }

    [Parameter]
    public Func<string, Task> OnViewOrder { get; set; }

    [Parameter]
    public int MeasurementCycleId { get; set; }

    /// <summary>
    /// Because this is an EventCallback, Blazor re-renders the parent after it runs; the Func
    /// callbacks above are plain delegates and do not trigger that re-render.
    /// </summary>
    [Parameter]
    public EventCallback<(string, int[])> OnMeasured { get; set; }

    [Parameter]
    public List<RenderCard> Cards { get; set; } = new List<RenderCard>();

    [Parameter]
    public int Columns { get; set; } = 4;

    [Parameter]
    public string ActiveOrderId { get; set; } = string.Empty;

    [Parameter]
    public string ActiveItemId { get; set; } = string.Empty;
}
