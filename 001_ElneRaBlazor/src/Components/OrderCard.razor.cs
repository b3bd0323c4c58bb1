/*
 * Renders one kitchen order as a card: a header with an urgency badge, ticket, customer or table,
 * server, order type and note, then a checkbox list of its items. The card can also show only the
 * part before or after Order.SplitIndex. BuildRenderTree builds the tree by hand from the
 * RenderHeader and RenderItems fragments and adds a done overlay when the order is finished.
 * Clicks go up through the OnOrderDone, OnViewOrder and OnItemDone delegates; the card itself only
 * flips an item's IsDone flag. After a render with a new MeasurementCycleId, it asks JavaScript
 * for item heights inside its root element and reports them through OnMeasured.
 */
using System.Globalization;
using Blazicons;
using BootstrapBlazor.Components;
using ElneRa.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ElneRa.Blazor.Dtos;
using ElneRa.Blazor.Resx;

namespace ElneRa.Blazor.Components;

public class OrderCard : ComponentBase
{
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Parameter]
    public KitchenOrder Order { get; set; }

    [Parameter]
    public UrgencyConfigDto UrgencyConfig { get; set; }

    /// <summary>
    /// Receives the order id, the item's index within the whole Order.Items list (not within the
    /// rendered half) and the item id; it is awaited after the local IsDone flag has already been
    /// flipped.
    /// </summary>
    [Parameter]
    public Func<string, int, string, Task> OnItemDone { get; set; }

    [Parameter]
    public Func<string, Task> OnOrderDone { get; set; }

    [Parameter]
    public Func<string, Task> OnViewOrder { get; set; }

    /// <summary>
    /// "Top" renders the header plus items [0, SplitIndex), "Bottom" renders a continuation label
    /// plus items [SplitIndex, Count), and any other value renders the full order.
    /// </summary>
    [Parameter]
    public string RenderHalf { get; set; } = "Full";

    /// <summary>
    /// When the order is done and both overlay flags are true, this full overlay wins and the light
    /// overlay is not rendered.
    /// </summary>
    [Parameter]
    public bool ShowDoneOverlay { get; set; } = true;

    [Parameter] public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// An item gets the "active" class only when both this id and ActiveItemId match its order and
    /// item.
    /// </summary>
    [Parameter] public string ActiveOrderId { get; set; } = string.Empty;
    [Parameter] public string ActiveItemId  { get; set; } = string.Empty;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree and passed to JavaScript, so that height
    /// measurement is limited to this card's DOM.
    /// </summary>
    private Microsoft.AspNetCore.Components.ElementReference _root;
    private bool _measuredOnce;

    // heights
    [Parameter] public EventCallback<(string orderId, int[] itemHeights)> OnMeasured { get; set; }    
    /// <summary>
    /// After any render where this differs from the last recorded cycle, OnAfterRenderAsync
    /// measures again, so setting a new value requests a remeasure.
    /// </summary>
    [Parameter] public int MeasurementCycleId { get; set; }
    /// <summary>
    /// Starts at -1, so the first render measures unless MeasurementCycleId is itself -1.
    /// </summary>
    private int _lastMeasurementCycle = -1;

    [Parameter] public bool ShowLightDoneOverlay { get; set; } = false;

    /// <summary>
    /// Exposed as the CSS custom property --itemsMax; for example, 320 gives "--itemsMax:320px",
    /// and null gives "100%".
    /// </summary>
    [Parameter] public int? ItemsMaxHeightPx { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Order is dereferenced without a check here and throughout, so the parameter must be set
        // before the first render.
        builder.AddAttribute(1, "class", "order-card-content bg-s " + (Order.IsSelected ? "bg-danger" : "") + " " + CssClass);
        var itemsMax = ItemsMaxHeightPx.HasValue ? $"{ItemsMaxHeightPx.Value}px" : "100%";
        builder.AddAttribute(2, "style", "--itemsMax:" + itemsMax + "; height: 100%; min-height: 0;");
        builder.AddAttribute(3, "data-order-id", Order.Id);
        builder.AddElementReferenceCapture(4, value => _root = value);

        // Each branch uses its own sequence numbers (5–6, 7–14, 15–16), so the diff treats a
        // change of RenderHalf as different content and does not patch one layout into another.
        if (RenderHalf == "Top")
        {
            builder.AddContent(5, RenderHeader());
            // With SplitIndex 3 and 5 items, Top shows items 0, 1 and 2, and the matching Bottom
            // card shows items 3 and 4.
            builder.AddContent(6, RenderItems(0, Order.SplitIndex));
        }
        else if (RenderHalf == "Bottom")
        {
            // continuation of a split card
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "order-card-header");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "continued-label fs-5");
            builder.AddContent(11, Icon(FontAwesomeSolidIcon.Link));
            builder.AddContent(12, " ");
            builder.AddContent(13, $"# {Order.TicketNumber}");
            builder.CloseElement();
            builder.CloseElement();
            // The range end is the item count, so the two halves together cover every item exactly
            // once.
            builder.AddContent(14, RenderItems(Order.SplitIndex, Order.Items.Count));
        }
        else
        {
            builder.AddContent(15, RenderHeader());
            builder.AddContent(16, RenderItems(0, Order.Items.Count));
        }

        // Both overlays depend on Order.IsDone; when neither flag is set, a finished order shows
        // no overlay at all.
        if (Order.IsDone && ShowDoneOverlay)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "done-overlay");
            builder.OpenElement(19, "span");
            builder.AddContent(20, localizer["Done"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Order.IsDone && ShowLightDoneOverlay)
        {
            builder.AddMarkupContent(21, "<div class=\"done-overlay-light\"></div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the header card. Its urgency badge finishes the order, its index pill opens the
    /// order, and its Bootstrap accordion, which starts expanded, holds the customer, table,
    /// server, time, type and note rows.
    /// </summary>
    private RenderFragment RenderHeader() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "order-card-header");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "cursor: default;");
        builder.AddAttribute(4, "class", "card bg-dark-subtle p-1");

        // urgency badge, click finishes the order
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "style", "cursor: pointer;");
        // A click anywhere on the badge wrapper calls OnOrderDone with the order id; if no
        // delegate is set, the click does nothing.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOrderDone?.Invoke(Order.Id)));
        builder.OpenComponent<UrgencyBadge>(8);
        builder.AddComponentParameter(9, "Order", Order);
        builder.AddComponentParameter(10, "Config", UrgencyConfig);
        // Counts quantities, not lines: lines with quantities 2 and 3 give TotalItems 5.
        builder.AddComponentParameter(11, "TotalItems", Order.Items.Sum(i => i.Quantity));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");

        // accordion header
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "accordion accordion-flush");
        // Every accordion id is suffixed with Order.Id, so several cards on one page do not toggle
        // each other's bodies through data-bs-target or data-bs-parent.
        builder.AddAttribute(15, "id", "accordionFlush-" + Order.Id);
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "accordion-item");
        builder.OpenElement(18, "h2");
        builder.AddAttribute(19, "class", "accordion-header");
        builder.AddAttribute(20, "id", "flush-headingOne-" + Order.Id);
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "class", "accordion-button collapsed bg-secondary-subtle p-1");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "data-bs-toggle", "collapse");
        builder.AddAttribute(25, "data-bs-target", "#flush-collapseOne-" + Order.Id);
        builder.AddAttribute(26, "aria-expanded", "false");
        builder.AddAttribute(27, "aria-controls", "flush-collapseOne-" + Order.Id);
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "container ps-0 pe-2");

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "style", "cursor: pointer;");
        // Clicking the card index pill calls OnViewOrder with the order id.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewOrder?.Invoke(Order.Id)));
        builder.AddAttribute(33, "class", "badge rounded-pill text-bg-dark fs-6 float-start");
        builder.AddContent(34, Order.CardIndex);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n");

        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "float-end fw-medium fs-4");
        builder.AddContent(38, Icon(BootstrapIcon.Receipt));
        builder.AddContent(39, " #");
        builder.AddContent(40, Order.TicketNumber);
        builder.CloseElement();

        builder.CloseElement(); // </div>
        builder.CloseElement(); // </button>
        builder.CloseElement(); // </h2>
        builder.AddMarkupContent(41, "\n");

        // accordion body
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "id", "flush-collapseOne-" + Order.Id);
        // "collapse show" makes the body start expanded, even though the button starts with the
        // "collapsed" class and aria-expanded is "false".
        builder.AddAttribute(44, "class", "container p-0 accordion-collapse collapse show");
        builder.AddAttribute(45, "aria-labelledby", "flush-headingOne-" + Order.Id);
        builder.AddAttribute(46, "data-bs-parent", "#accordionFlush-" + Order.Id);
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "accordion-body  p-1 pt-0 pb-0 mt-0 mb-0");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "container-fluid ps-0 pe-0");

        // If both name and table are present, they get two columns; if only one is present, it
        // gets a single row; if neither is present, nothing is rendered. IsNullOrEmpty lets
        // whitespace-only values through, unlike the later checks, which use IsNullOrWhiteSpace.
        if (!string.IsNullOrEmpty(Order.CustomerName) && !string.IsNullOrEmpty(Order.Table))
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "row ps-0 pe-0");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "col-sm-6 text-primary-emphasis fw-semibold fs-5");
            builder.AddContent(55, Icon(BootstrapIcon.PersonFill));
            builder.AddContent(56, " ");
            builder.AddContent(57, Order.CustomerName);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "col-sm-6 text-end text-primary-emphasis fw-semibold fs-5");
            builder.AddContent(61, Icon(GoogleMaterialFilledIcon.TableBar));
            builder.AddContent(62, " ");
            builder.AddContent(63, Order.Table);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(Order.CustomerName))
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "row ps-0 pe-0");
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "float-start text-primary-emphasis fw-semibold fs-5");
            builder.AddContent(68, Icon(BootstrapIcon.PersonFill));
            builder.AddContent(69, " ");
            builder.AddContent(70, Order.CustomerName);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(Order.Table))
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "row ps-0 pe-0");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "text-end text-primary-emphasis fw-semibold fs-5");
            builder.AddContent(75, Icon(GoogleMaterialFilledIcon.TableBar));
            builder.AddContent(76, " ");
            builder.AddContent(77, Order.Table);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The placed time appears only in this row, so it is hidden when TakenBy is blank.
        if (!string.IsNullOrWhiteSpace(Order.TakenBy))
        {
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "row ps-0 pe-0");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "col-6 text-sm-start text-nowrap order-meta float-start fs-6 mb-1");
            builder.AddContent(82, Icon(BootstrapIcon.PersonVcardFill));
            builder.AddContent(83, " ");
            builder.AddContent(84, Order.TakenBy);
            builder.CloseElement();
            builder.AddMarkupContent(85, "\n");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "col-6 text-end order-meta float-end fs-6");
            // "t" is the short time pattern of the current culture, so the output depends on the
            // culture of the rendering thread.
            builder.AddContent(88, Order.TimePlaced.ToString("t", CultureInfo.CurrentCulture));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.OrderType))
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "row pt-0 pb-0 m-0");
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "badge text-bg-warning mb-1 fs-4");
            builder.AddContent(93, Order.OrderType);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Order.Note))
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "row pt-0 pb-0 m-0");
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "badge text-bg-danger p-2 mb-1 ms-0 fs-6 text-wrap");
            builder.AddContent(98, Icon(FontAwesomeSolidIcon.NoteSticky));
            builder.AddContent(99, " ");
            builder.AddContent(100, Order.Note);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement(); // container-fluid
        builder.CloseElement(); // accordion-body
        builder.CloseElement(); // accordion-collapse
        builder.CloseElement(); // accordion-item
        builder.CloseElement(); // accordion
        builder.CloseElement(); // card
        builder.CloseElement(); // order-card-header
    };

    /// <summary>
    /// Wraps a Blazicons SVG in a Blazicon component so that it can be inserted as content anywhere
    /// in the tree.
    /// </summary>
    private static RenderFragment Icon(Blazicons.SvgIcon svg) => builder =>
    {
        builder.OpenComponent<Blazicon>(0);
        builder.AddComponentParameter(1, "Svg", svg);
        builder.CloseComponent();
    };
    
    /// <summary>
    /// Renders the half-open range [startIndex, endIndex) of Order.Items by direct indexing, so
    /// endIndex must not exceed Items.Count; if startIndex is greater than or equal to endIndex,
    /// the list group is empty.
    /// </summary>
    private RenderFragment RenderItems(int startIndex, int endIndex) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-group");

        for (var i = startIndex; i < endIndex; i++)
        {
            // The for loop variable is shared across iterations, so this copy gives each change
            // handler the index of its own item and not the final loop value.
            var index = i;
            var item = Order.Items[i];
            var isActive = Order.Id == ActiveOrderId && item.ItemId == ActiveItemId;
            var liClass = "list-group-item fw-bold order-item";
            if (isActive) liClass += " active";
            if (item.Status == KitchenItemStatus.Voided) liClass += " text-decoration-line-through opacity-50";

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", liClass);
            builder.AddAttribute(4, "id", "item-" + item.ItemId);
            // Keying by ItemId keeps each label's DOM element matched to its item when items
            // shift; Blazor throws if two siblings share a key, so item ids must be unique within
            // the range.
            builder.SetKey(item.ItemId);

            // checkbox
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "class", "form-check-input me-1");
            builder.AddAttribute(7, "type", "checkbox");
            // The checkbox state comes from item.IsDone on every render, not from the browser's
            // own toggled state.
            builder.AddAttribute(8, "checked", item.IsDone);

            // Voided items get a disabled checkbox and no change handler, so they cannot be marked
            // done from the card.
            if (item.Status == KitchenItemStatus.Voided)
            {
                builder.AddAttribute(9, "disabled", true);
            }
            else
            {
                // On change, the handler flips IsDone on the shared item object before awaiting
                // OnItemDone, so the flag changes even when no delegate is set.
                builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async _ => 
                {
                    item.IsDone = !item.IsDone;
                    if (OnItemDone is not null) await OnItemDone(Order.Id, index, item.ItemId);
                }));
            }
            builder.CloseElement(); // </input>

            // text
            builder.AddContent(10, $" {item.Quantity} {item.ItemName}");

            // VOID badge
            if (item.Status == KitchenItemStatus.Voided)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "badge bg-danger ms-2");
                builder.AddContent(13, "VOID");
                builder.CloseElement();
            }
            else if (item.Status == KitchenItemStatus.Replaced)
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "badge bg-info text-dark ms-2");
                builder.AddContent(16, "Replaced");
                builder.CloseElement();
            }

            // modifiers list
            if (item.Modifiers?.Count > 0)
            {
                builder.OpenElement(17, "ul");
                builder.AddAttribute(18, "class", "order-mods fw-semibold mb-0");
                foreach (var mod in item.Modifiers)
                {
                    builder.OpenElement(19, "li");
                    builder.AddContent(20, mod);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement(); // </label>
        }

        builder.CloseElement(); // </div>
    };
    
    /// <summary>
    /// Measures item heights once for each new MeasurementCycleId and passes them to OnMeasured.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Any exception from JavaScript interop or from OnMeasured is swallowed. A failure before
        // the cycle is recorded leaves it unrecorded, so the next render tries again.
        try
        {
            // This check covers only the three named values; any other RenderHalf value renders
            // the full card but is never measured.
            if (RenderHalf == "Full" || RenderHalf == "Top" || RenderHalf == "Bottom")
            {
                // only measure when a new cycle id appears
                if (_lastMeasurementCycle != MeasurementCycleId)
                {
                    // give the browser a chance to finish layout for all halves
                    await JS.InvokeVoidAsync("nextAnimationFrame");

                    // Calls the page's measureOrderItemHeightsWithin function on this card's root
                    // element and reads back an int array.
                    var heights = await JS.InvokeAsync<int[]>(
                        "measureOrderItemHeightsWithin", _root);

                    // A null or empty result does not record the cycle, so measurement repeats
                    // after the next render until heights come back.
                    if (heights is { Length: > 0 })
                    {
                        // mark as measured for THIS cycle
                        _lastMeasurementCycle = MeasurementCycleId;
                        // The cycle is recorded before this callback, so an exception inside
                        // OnMeasured does not cause the same cycle to be measured again.
                        await OnMeasured.InvokeAsync((Order.Id, heights));
                    }
                }
            }
        }
        catch { /* ignore */ }
    }
}
