/*
 * Shows one station's kitchen orders as a Blazor server component whose markup is built directly
 * in BuildRenderTree: a sidebar of buttons, a paged grid of order cards in Classic or Tiled
 * layout, a pager bar and modal dialogs. Orders are fetched from the orders API at start and again
 * whenever the hub client reports updates. LoadOrders filters and reorders them and reapplies
 * cached split points, then GetPageCards expands each order into one Full card or a Top and Bottom
 * pair and slices out the current page. After a render that follows a change, OnAfterRenderAsync
 * draws the page's unmeasured orders whole, OnCardMeasured collects the item heights the view
 * reports, and FinalizeSplitIndicesAsync turns those heights into split points. Fields such as
 * _ordersChanged, _applySplits, _pageIndex and the split cache are shared by all of these paths,
 * so the order in which they are written matters.
 */
using Blazicons;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using ElneRa.Blazor.Dtos;
using ElneRa.Blazor.Models;
using ElneRa.Blazor.Resx;
using ElneRa.Blazor.Services;
using ElneRa.Shared;

namespace ElneRa.Blazor.Components.Pages
{
    /// <summary>
    /// The page is reached at /orders. OnInitializedAsync reads the station from the query string
    /// of the current URI.
    /// </summary>
    [Route("/orders")]
    [Orders.InteractiveServerRenderMode]
    public class Orders : ComponentBase, IAsyncDisposable
    {
        [Inject] private IStringLocalizer<Resources> localizer { get; set; }
        [Inject] private FullScreenService FullScreenService { get; set; }
        [Inject] private OrderHubClient HubClient { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Inject] private NavigationManager NavManager { get; set; }
        [Inject] private IJSRuntime JS { get; set; }

        [Parameter] public string station { get; set; }

        /// <summary>
        /// "All" is kept when the query has no station, and then LoadOrders applies no station
        /// filter. The name is also sent to the station and urgency APIs and to the recall page
        /// link, and LoadOrders compares it without regard to case.
        /// </summary>
        private string StationName = "All";
        /// <summary>
        /// Holds the orders on the board in display order. The sidebar count, the page count and
        /// every card list are derived from it, so code that changes it must rebuild VisibleCards
        /// before the change shows.
        /// </summary>
        private List<KitchenOrder> FilteredOrders = new();
        private StationLayoutConfig? layoutConfig;
        private UrgencyConfigDto? urgencyConfig;
        /// <summary>
        /// Tracks the chosen layout for the sidebar icon and for toggling. Rendering and grouping
        /// read layoutConfig.LayoutMode, so the two are always written together.
        /// </summary>
        private string layoutMode = "Classic";
        private const int MaxCardHeight = 600;
        /// <summary>
        /// Holds the orders that the last finalization found too tall for one card. LoadOrders
        /// keeps a cached split only for these orders, or when the cached split already equals the
        /// item count.
        /// </summary>
        private HashSet<string> OversizedOrders = new();
        /// <summary>
        /// Maps each order id to its position after the previous load, so existing orders keep
        /// their places and orders the server adds later are placed after them.
        /// </summary>
        private readonly Dictionary<string, int> _orderIndexMap = new();
        /// <summary>
        /// Holds orders marked done locally, keyed by id. LoadOrders adds them back while their
        /// animation runs if the server no longer returns them.
        /// </summary>
        private readonly Dictionary<string, KitchenOrder> _localSnapshot = new();
        /// <summary>
        /// Holds ids of orders whose done animation is playing. Both LoadOrders and the tiled
        /// grouping keep a done order on the board while its id is in this set.
        /// </summary>
        private readonly HashSet<string> PendingDoneAnimation = new();
        /// <summary>
        /// OnOrdersChanged ignores hub updates until this UTC time. DateTime.MinValue means no
        /// freeze is in effect.
        /// </summary>
        private DateTime _freezeUntil = DateTime.MinValue;
        /// <summary>
        /// Starts at 1.0 and is replaced after the first render by the scale the browser has saved.
        /// FontScaleChange moves it in steps of 0.1.
        /// </summary>
        private double fontScale = 1.0;
        /// <summary>
        /// Grid column count, set from getColumnsForWidth and from OnFontScaleChangedFromJs. It
        /// sets the page size, so changing it shifts which cards fall on each page.
        /// </summary>
        private int _columns = 4;


        /// <summary>
        /// Cards on the current page in display order, rebuilt only by GetPageCards through the two
        /// Rebuild methods. ClassicView renders it directly.
        /// </summary>
        private List<RenderCard> VisibleCards = new();
        /// <summary>
        /// VisibleCards grouped into columns of at most two cards for TiledView. It is refreshed
        /// only by RebuildAndGroupVisibleCards, and only in Tiled mode.
        /// </summary>
        private List<List<RenderCard>> _tiledColumns = new();
        /// <summary>
        /// Zero-based index of the current page. Every path that can shrink the page count clamps
        /// it into 0 to _totalPages - 1.
        /// </summary>
        private int _pageIndex;
        /// <summary>
        /// With 4 columns, a Classic page holds 4 cards and a Tiled page holds 8.
        /// </summary>
        private int _pageSize => layoutConfig?.LayoutMode == "Tiled" ? _columns * 2 : _columns; // tiled rows of 2 cards per full screen
        private int _totalPages
        {
            get
            {
                // Counts cards rather than orders, using the current _applySplits, so a split
                // order counts twice. For example, 5 orders with one split in Classic with 4
                // columns give 6 cards, and Ceiling(6 / 4) is 2 pages. The whole list is expanded
                // on every read, and this happens at each render.
                int cards = ExpandOrdersToCards(this.FilteredOrders, _applySplits, null).Count();
                // Max keeps the count at 1 when there are no cards, so the pager reads "1 of 1"
                // and both pager buttons are disabled.
                return Math.Max(1, (int)Math.Ceiling(cards / (double)_pageSize));

            }
        }

        /// <summary>
        /// The orders behind this page's cards, sliced with the same index and size as
        /// GetPageCards, so a split order that pushes cards onward is counted as two. Measurement,
        /// hashing and opening an order work on this list.
        /// </summary>
        private List<KitchenOrder> PagedOrders => ExpandOrdersToCards(FilteredOrders, _applySplits).Skip(_pageIndex * _pageSize).Take(_pageSize).Select(c => c.Order).Distinct().ToList();

        /// <summary>
        /// Pixel heights of each item, keyed by order id, as reported by the view for the current
        /// measurement pass. They are cleared when each pass begins.
        /// </summary>
        private readonly Dictionary<string, int[]> _measuredItemHeights = new();
        /// <summary>
        /// Id of the last measurement cycle that was finalized, or -1 before any. It stops the same
        /// cycle from being finalized twice by the timer and by OnCardMeasured.
        /// </summary>
        private int _measurementFinalizedForId = -1;

        /// <summary>
        /// Split index per order id, kept across reloads and page changes. An order with no entry
        /// counts as unmeasured and is drawn whole in the next measurement pass.
        /// </summary>
        private readonly Dictionary<string, int> _splitIndexCache = new();
        private string _visiblePageHash = "";
        /// <summary>
        /// Ids of orders on the current page that have no cached split. The selective rebuild draws
        /// them as Full cards so the view can measure every item.
        /// </summary>
        private readonly HashSet<string> _needsMeasurement = new();
        /// <summary>
        /// Keyboard cursor within the selected order's items. -1 means no item, which makes
        /// MarkItems do nothing and activeItemId empty.
        /// </summary>
        private int currentItemIndex = -1;
        /// <summary>
        /// Created on the first render and passed to JS so the browser can call
        /// OnFontScaleChangedFromJs. It is released in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<Orders> _selfRef;
        /// <summary>
        /// Marks that the cards must be re-evaluated after the next render. OnAfterRenderAsync
        /// clears it and then either starts a measurement pass or applies the cached splits.
        /// </summary>
        private bool _ordersChanged = false;
        /// <summary>
        /// Controls whether orders with a split index below their item count become Top and Bottom
        /// cards. Only Classic mode sets it true, at the start of a measurement pass or once all
        /// orders are measured. Page and order changes reset it to false, so those renders first
        /// show every order whole.
        /// </summary>
        private bool _applySplits = false;
        /// <summary>
        /// True from the start of a measurement pass until it is finalized. While it is false,
        /// OnCardMeasured drops every report.
        /// </summary>
        private bool _waitingForMeasurements = false;
        /// <summary>
        /// Incremented by each measurement pass. A timer or report belonging to an older pass
        /// compares against it and does nothing.
        /// </summary>
        private int _measurementCycleId = 0;
        /// <summary>
        /// Order ids present after the previous hub update. Only ids outside this set count as new
        /// and play the station sound.
        /// </summary>
        HashSet<string> _lastOrderIds = new();
        private KitchenOrder LastOrderDone;
        private bool ShowSelectedOrder;
        private bool ShowLastOrderDone;
        private bool OpenHelp;
        RenderCard? currentSelectedCard = null;
        private string _stationSound = "ding.mp3";
        /// <summary>
        /// An empty string means no order is selected. LoadOrders uses it to set IsSelected again
        /// on the freshly deserialized order objects after each reload.
        /// </summary>
        string selectedOrderId = "";
        private bool muteSound = false;

        /// <summary>
        /// Builds the markup through RenderTreeBuilder. Blazor's diffing matches frames by their
        /// sequence numbers, so each call site keeps its fixed literal number. New frames need
        /// unused numbers placed in source order, and existing ones must not be renumbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JaltaNo KDS")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "main-layout");

            // Sidebar
            builder.OpenElement(6, "aside");
            builder.AddAttribute(7, "class", "sidebar");

            builder.OpenElement(8, "label");
            // Full-screen mode adds extra top margin above the sidebar label.
            builder.AddAttribute(9, "class", "fw-semibold mb-0  " + (IsFullScreen ? "mt-5" : "mt-2"));
            builder.AddContent(10, (string)localizer["Orders"]);
            builder.CloseElement();

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "style", "width: 66px;");
            builder.AddAttribute(14, "class", "badge text-bg-success mt-0 mb-4 fs-4");
            // Shows the count of every order on the board, not only those on the current page.
            builder.AddContent(15, FilteredOrders.Count);
            builder.CloseElement();

            builder.OpenElement(17, "button");
            // A tabindex of -1 keeps the sidebar buttons out of the Tab order. Keyboard control
            // goes through the card wrapper's onkeydown handler, and most handlers return focus to
            // that wrapper.
            builder.AddAttribute(18, "tabindex", "-1");
            builder.AddAttribute(19, "style", "width: 66px;height:46px;");
            builder.AddAttribute(20, "class", "btn btn-primary btn-sm m-2");
            // Creating the callback with this as the receiver makes Blazor re-render the component
            // after the handler finishes.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeStation));
            builder.OpenElement(22, "div");
            builder.OpenComponent<Blazicon>(23);
            builder.AddComponentParameter(24, "Svg", FontAwesomeSolidIcon.Display);
            builder.CloseComponent();
            builder.AddContent(25, (string)localizer["Station"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "tabindex", "-1");
            builder.AddAttribute(29, "style", "width: 66px;height:46px;");
            builder.AddAttribute(30, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLastOrderDone));
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "fs-3");
            builder.OpenComponent<Blazicon>(34);
            builder.AddComponentParameter(35, "Svg", FontAwesomeSolidIcon.Reply);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "tabindex", "-1");
            builder.AddAttribute(39, "style", "width: 66px;height:46px;");
            builder.AddAttribute(40, "class", "btn btn-primary btn-sm m-2");
            // Opens the recall list for the same station, with the name escaped so spaces or
            // symbols survive in the query string.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                (Action)(() => NavManager.NavigateTo("/recall-orders?station=" + Uri.EscapeDataString(StationName), false, false))));
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "fs-3");
            builder.OpenComponent<Blazicon>(44);
            builder.AddComponentParameter(45, "Svg", FontAwesomeSolidIcon.RectangleList);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "tabindex", "-1");
            builder.AddAttribute(49, "style", "width: 66px;height:46px;");
            builder.AddAttribute(50, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeLayoutMode));
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "fs-3");
            builder.OpenComponent<Blazicon>(54);
            // The icon follows layoutMode, which ChangeLayoutMode toggles and OnAfterRenderAsync
            // sets from the saved browser setting.
            builder.AddComponentParameter(55, "Svg", layoutMode == "Classic" ? FontAwesomeSolidIcon.Table : FontAwesomeSolidIcon.TableColumns);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "button");
            builder.AddAttribute(58, "tabindex", "-1");
            builder.AddAttribute(59, "style", "width: 66px;height:46px;");
            builder.AddAttribute(60, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MuteSound));
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "fs-3");
            builder.OpenComponent<Blazicon>(64);
            // The volume-up icon shows while muted and the mute icon shows while sound is on.
            builder.AddComponentParameter(65, "Svg", muteSound ? BootstrapIcon.VolumeUpFill : BootstrapIcon.VolumeMuteFill);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "tabindex", "-1");
            builder.AddAttribute(69, "style", "width: 66px;height:46px;");
            builder.AddAttribute(70, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullScreen));
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "fs-3");
            builder.OpenComponent<Blazicon>(74);
            builder.AddComponentParameter(75, "Svg", IsFullScreen ? GoogleMaterialFilledIcon.FullscreenExit : GoogleMaterialFilledIcon.Fullscreen);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "tabindex", "-1");
            builder.AddAttribute(79, "style", "width: 66px;height:46px;");
            builder.AddAttribute(80, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadPage));
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "fs-3");
            builder.OpenComponent<Blazicon>(84);
            builder.AddComponentParameter(85, "Svg", GoogleMaterialFilledIcon.Refresh);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "tabindex", "-1");
            builder.AddAttribute(89, "style", "width: 66px;height:46px;");
            builder.AddAttribute(90, "class", "btn btn-primary btn-sm m-2");
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHelp));
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "fs-3");
            builder.OpenComponent<Blazicon>(94);
            builder.AddComponentParameter(95, "Svg", GoogleMaterialFilledIcon.Help);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement(); // aside

            // Content area
            builder.OpenElement(97, "section");
            builder.AddAttribute(98, "class", "content-area");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "id", "main-card-wrapper");
            builder.AddAttribute(101, "role", "button");
            builder.AddAttribute(102, "tabindex", "0");
            // tabindex 0 makes the wrapper focusable so it can receive key events. Its id is the
            // target of every setFocusToElement call in this class.
            builder.AddAttribute(103, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(104, "class", "grid-wrapper p-1");

            // Id of the item under the keyboard cursor in the selected order. It is empty when no
            // card is selected or the cursor is -1, because ElementAtOrDefault returns null for an
            // index outside the list. The grid views and the selected-order modal receive it.
            string activeItemId = currentSelectedCard?.Order.Items.ElementAtOrDefault(currentItemIndex)?.ItemId ?? string.Empty;

            // Pages hold cards: with a split order, a page can hold cards beyond PagedOrders.
            if (VisibleCards.Count == 0)
            {
                // Shown whenever the current page has no cards, including before the first load
                // finishes.
                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "empty-grid");
                builder.OpenElement(107, "p");
                builder.AddAttribute(108, "class", "empty-message");
                builder.AddContent(109, (string)localizer["NoActiveOrdersMsg"]);
                builder.CloseElement();
                builder.OpenComponent<Spinner>(111);
                builder.AddComponentParameter(112, "SpinnerType", SpinnerType.Grow);
                builder.AddComponentParameter(113, "Size", Size.Small);
                builder.AddComponentParameter(114, "Class", "ms-3");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (layoutConfig?.LayoutMode == "Tiled")
            {
                // TiledView receives the grouped _tiledColumns rather than VisibleCards, so a
                // Tiled change shows only after RebuildAndGroupVisibleCards has run.
                builder.OpenComponent<TiledView>(115);
                builder.AddComponentParameter(116, "ColumnsData", _tiledColumns);
                builder.AddComponentParameter(117, "Columns", _columns);
                builder.AddComponentParameter(118, "UrgencyConfig", urgencyConfig);
                // These handlers are passed as plain delegates rather than EventCallbacks, so
                // Blazor does not re-render this component after them. Each handler calls
                // StateHasChanged itself. OnMeasured is an EventCallback, so the component
                // re-renders after each report.
                builder.AddComponentParameter(119, "OnItemDone", (Func<string, int, string, Task>)MarkItemDone);
                builder.AddComponentParameter(120, "OnOrderDone", (Func<string, Task>)MarkOrderDone);
                builder.AddComponentParameter(121, "OnViewOrder", (Func<string, Task>)ViewOrder);
                builder.AddComponentParameter(122, "OnMeasured", EventCallback.Factory.Create<(string, int[])>(this, OnCardMeasured));
                // Passes a new value to the view with each measurement pass.
                builder.AddComponentParameter(123, "MeasurementCycleId", _measurementCycleId);
                builder.AddComponentParameter(124, "ActiveOrderId", currentSelectedCard?.Order.Id);
                builder.AddComponentParameter(125, "ActiveItemId", activeItemId);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ClassicView>(126);
                // ClassicView renders VisibleCards directly, so Top and Bottom halves appear here
                // only when _applySplits was true at the last rebuild.
                builder.AddComponentParameter(127, "Cards", VisibleCards);
                builder.AddComponentParameter(128, "Columns", _columns);
                builder.AddComponentParameter(129, "UrgencyConfig", urgencyConfig);
                builder.AddComponentParameter(130, "OnItemDone", (Func<string, int, string, Task>)MarkItemDone);
                builder.AddComponentParameter(131, "OnOrderDone", (Func<string, Task>)MarkOrderDone);
                builder.AddComponentParameter(132, "OnViewOrder", (Func<string, Task>)ViewOrder);
                builder.AddComponentParameter(133, "OnMeasured", EventCallback.Factory.Create<(string, int[])>(this, OnCardMeasured));
                builder.AddComponentParameter(134, "MeasurementCycleId", _measurementCycleId);
                builder.AddComponentParameter(135, "ActiveOrderId", currentSelectedCard?.Order.Id);
                builder.AddComponentParameter(136, "ActiveItemId", activeItemId);
                builder.CloseComponent();
            }

            // Pager bar
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "pager-bar");

            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "pager-left");
            builder.OpenElement(141, "strong");
            builder.AddContent(142, StationName);
            builder.AddContent(143, " ");
            builder.AddContent(144, (string)localizer["Orders"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "pager-center");
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "role", "button");
            builder.AddAttribute(150, "tabindex", "-1");
            builder.AddAttribute(151, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(152, "class", "btn btn-secondary fs-5 pt-0 pb-0");
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevPage));
            // The previous-page button is disabled on the first page. Its key handler still calls
            // HandleKeyDown, whose page keys check the bounds themselves.
            builder.AddAttribute(154, "disabled", _pageIndex == 0);
            builder.OpenComponent<Blazicon>(155);
            builder.AddComponentParameter(156, "Svg", FontAwesomeSolidIcon.AnglesLeft);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(158, "span");
            builder.AddAttribute(159, "class", "align-content-center fw-semibold");
            builder.AddContent(160, (string)localizer["Page"]);
            builder.AddContent(161, " ");
            builder.AddContent(162, _pageIndex + 1);
            builder.AddContent(163, " ");
            builder.AddContent(164, (string)localizer["of"]);
            builder.AddContent(165, " ");
            builder.AddContent(166, _totalPages);
            builder.CloseElement();
            builder.OpenElement(168, "button");
            builder.AddAttribute(169, "role", "button");
            builder.AddAttribute(170, "tabindex", "-1");
            builder.AddAttribute(171, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(172, "class", "btn btn-secondary fs-5 pt-0 pb-0");
            builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            // Disabled on the last page. The comparison reads _totalPages, which expands all
            // orders again during this render.
            builder.AddAttribute(174, "disabled", _pageIndex >= _totalPages - 1);
            builder.OpenComponent<Blazicon>(175);
            builder.AddComponentParameter(176, "Svg", FontAwesomeSolidIcon.AnglesRight);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "pager-right");
            // AddMarkupContent inserts the string as raw HTML rather than as escaped text.
            builder.AddMarkupContent(180, "<label class=\"fw-semibold fs-5\">Zoom</label>");
            builder.OpenElement(181, "button");
            builder.AddAttribute(182, "role", "button");
            builder.AddAttribute(183, "tabindex", "-1");
            builder.AddAttribute(184, "class", "btn btn-success fs-5 pt-0 pb-0");
            builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FontScaleChange("decrement")));
            builder.OpenComponent<Blazicon>(186);
            builder.AddComponentParameter(187, "Svg", FontAwesomeSolidIcon.Minus);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(189, "span");
            builder.AddAttribute(190, "class", "fs-5");
            // FontScaleChange rounds the scale to one decimal, so it displays as a value such as
            // 1.2.
            builder.AddContent(191, fontScale);
            builder.AddMarkupContent(192, " ×");
            builder.CloseElement();
            builder.OpenElement(194, "button");
            builder.AddAttribute(195, "role", "button");
            builder.AddAttribute(196, "tabindex", "-1");
            builder.AddAttribute(197, "class", "btn btn-success fs-5 pt-0 pb-0");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FontScaleChange("increment")));
            builder.OpenComponent<Blazicon>(199);
            builder.AddComponentParameter(200, "Svg", FontAwesomeSolidIcon.Plus);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement(); // pager-right

            builder.CloseElement(); // pager-bar
            builder.CloseElement(); // main-card-wrapper
            builder.CloseElement(); // section
            builder.CloseElement(); // main-layout

            // Modals
            if (ShowLastOrderDone && LastOrderDone != null)
            {
                // Only one order modal shows at a time, and the last finished order takes
                // priority. The help modal is checked separately and can appear alongside either
                // one.
                builder.OpenComponent<RecallOrderDetail>(201);
                builder.AddComponentParameter(202, "SelectedOrder", LastOrderDone);
                builder.AddComponentParameter(203, "CloseModal", EventCallback.Factory.Create(this, CloseModal));
                builder.CloseComponent();
            }
            else if (ShowSelectedOrder && currentSelectedCard != null)
            {
                // This modal receives the same item, order and view callbacks as the grid, so
                // items and orders can be completed from inside it.
                builder.OpenComponent<RecallOrderDetail>(204);
                builder.AddComponentParameter(205, "SelectedOrder", currentSelectedCard.Order);
                builder.AddComponentParameter(206, "UrgencyConfig", urgencyConfig);
                builder.AddComponentParameter(207, "OnItemDone", (Func<string, int, string, Task>)MarkItemDone);
                builder.AddComponentParameter(208, "OnOrderDone", (Func<string, Task>)MarkOrderDone);
                builder.AddComponentParameter(209, "OnViewOrder", (Func<string, Task>)ViewOrder);
                builder.AddComponentParameter(210, "CloseModal", EventCallback.Factory.Create(this, CloseModal));
                builder.AddComponentParameter(211, "CssClass", currentSelectedCard?.CssClass);
                builder.AddComponentParameter(212, "ActiveOrderId", currentSelectedCard?.Order.Id);
                builder.AddComponentParameter(213, "ActiveItemId", activeItemId);
                builder.CloseComponent();
            }

            if (OpenHelp)
            {
                builder.OpenComponent<Help>(214);
                builder.AddComponentParameter(215, "CloseModal", EventCallback.Factory.Create(this, CloseModal));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The order of steps matters. The layout config is set before the first await, the hub
        /// handler is attached before the hub starts so no update is missed, and _lastOrderIds is
        /// seeded from the first load so the orders already open do not play the new-order sound.
        /// An exception from the station or urgency request ends initialization before the hub is
        /// started.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Read station from query (e.g., ?station=All  or ?station=Bar)
            var uri = NavManager.ToAbsoluteUri(NavManager.Uri);
            if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("station", out var s))
                StationName = s!;

            // A path starting with "/" resolves from the site root of BaseUri, not from any
            // sub-path BaseUri contains.
            var url = new Uri(new Uri(NavManager.BaseUri), $"/api/stations/{Uri.EscapeDataString(StationName)}");
            // Set before the first await: the first render's OnAfterRenderAsync writes the saved
            // browser layout into it.
            await LoadLayoutConfig();

            var station = await Http.GetFromJsonAsync<StationDto>(url);
            // Falls back to "ding.mp3" when the station response is null or has no sound set.
            _stationSound = station?.NotificationSound ?? "ding.mp3";
            HubClient.OrdersUpdated += OnOrdersChanged;
            await LoadUrgencyConfig();
            await LoadOrders();
            _lastOrderIds = FilteredOrders.Select(o => o.Id).ToHashSet();
            // Setting _ordersChanged with _applySplits false makes the first renders show whole
            // cards, and OnAfterRenderAsync then measures them.
            _ordersChanged = true;
            _applySplits = false;
            await InvokeAsync(StateHasChanged);
            await HubClient.StartAsync();
        }

        /// <summary>
        /// On the first render, applies the browser's saved font scale, column count and layout,
        /// then rebuilds the cards. On any render after a change flag was set, either starts a
        /// measurement pass or applies the cached splits. Both parts can run in the same call,
        /// because OnInitializedAsync leaves _ordersChanged set.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _selfRef = DotNetObjectReference.Create(this);
                // Lets the browser call OnFontScaleChangedFromJs with a new column count whenever
                // the scale changes there.
                await JS.InvokeVoidAsync("registerFontScaleHandler", _selfRef);

                // Read saved font scale and apply it
                var savedScale = await JS.InvokeAsync<double>("getFontScale");
                fontScale = savedScale;
                // A zero from getFontScale is treated as no saved value and replaced by 1.0.
                if (fontScale == 0) fontScale = 1.0;

                // Apply to wrapper
                await JS.InvokeVoidAsync("setFontScale", fontScale);

                // Get columns for saved font size
                int columns = await JS.InvokeAsync<int>("getColumnsForWidth", fontScale);
                this._columns = columns;
                string newLayout = await JS.InvokeAsync<string>("getLayoutConfig");
                layoutMode = newLayout;
                // layoutConfig was set by LoadLayoutConfig before the first await in
                // OnInitializedAsync, so it exists here.
                layoutConfig.LayoutMode = layoutMode;

                // The column count and layout may have just changed, so the page is re-sliced with
                // the new page size before the first interactive render.
                RebuildVisibleCardsWithSelectiveFull();
                await RebuildAndGroupVisibleCards();

                await JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
                StateHasChanged();

            }



            if (_ordersChanged)
            {
                // The flag is cleared before any await, so a render that happens during the awaits
                // below does not start a second pass for the same change.
                _ordersChanged = false;



                // Decides from the cache alone whether any order on the page still needs
                // measuring.
                RefreshNeedsMeasurementForPage();

                if (_needsMeasurement.Count > 0)
                {
                    // 🔥 Clean room for measurement
                    await BeginMeasurementPassAsync();
                }
                else
                {
                    // Every order on the page already has a cached split, so Classic mode can show
                    // the halves at once. Tiled mode never splits cards.
                    _applySplits = layoutConfig?.LayoutMode == "Classic" ? true : false;
                    RebuildVisibleCardsWithSelectiveFull();
                    await RebuildAndGroupVisibleCards();
                    StateHasChanged();
                }
            }

        }

        /// <summary>
        /// Rebuilds without the measurement set, so when _applySplits is true every order whose
        /// split index is below its item count becomes two cards.
        /// </summary>
        private void RebuildVisibleCards()
        {
            VisibleCards = GetPageCards(_applySplits);
        }

        /// <summary>
        /// Same as RebuildVisibleCards, except that orders in _needsMeasurement stay as single Full
        /// cards so all their items are rendered for measuring.
        /// </summary>
        private void RebuildVisibleCardsWithSelectiveFull()
        {
            VisibleCards = GetPageCards(_applySplits, _needsMeasurement);
        }

        /// <summary>
        /// Reads PagedOrders, which is sliced with the current _applySplits, so it reflects the
        /// cards the page will show.
        /// </summary>
        private void RefreshNeedsMeasurementForPage()
        {
            _needsMeasurement.Clear();

            foreach (var order in PagedOrders)
            {
                if (!_splitIndexCache.TryGetValue(order.Id, out var _))
                {
                    _needsMeasurement.Add(order.Id);
                }
            }
        }

        /// <summary>
        /// Each call starts a new cycle: it clears the old heights, renders unmeasured orders
        /// whole, and starts a timer. If 250 ms later no heights have arrived and no newer pass has
        /// started, a new pass begins. This repeats every 250 ms until a report arrives. If only
        /// some heights arrived, the split is finalized with them, and orders without heights fall
        /// back to the average height.
        /// </summary>
        private async Task BeginMeasurementPassAsync()
        {
            _measurementCycleId++;
            _waitingForMeasurements = true;
            _measuredItemHeights.Clear();

            // Compute needsMeasurement FIRST, before splitting
            RefreshNeedsMeasurementForPage();
            // Measured orders are shown split while unmeasured ones stay whole, because the
            // rebuild below passes _needsMeasurement.
            _applySplits = layoutConfig?.LayoutMode == "Classic" ? true : false;
            // Use the overload with needsMeasurement
            RebuildVisibleCardsWithSelectiveFull();
            StateHasChanged();

            // Captured so the delayed check can tell whether a newer pass has replaced this one.
            int thisCycle = _measurementCycleId;

            // The timer runs without being awaited. InvokeAsync runs its body on the component's
            // dispatcher, in turn with event handlers and renders.
            _ = InvokeAsync(async () =>
            {
                await Task.Delay(250);

                if (_waitingForMeasurements
                    && _measuredItemHeights.Count == 0
                    && thisCycle == _measurementCycleId)
                {
                    await BeginMeasurementPassAsync();
                }
                else if (_waitingForMeasurements
                         && _measurementFinalizedForId != thisCycle
                         && thisCycle == _measurementCycleId)
                {
                    await FinalizeSplitIndicesAsync(thisCycle);
                }
            });
        }

        /// <summary>
        /// Fetches all orders, keeps open ones and those still animating, filters by station, keeps
        /// the previous display order and reapplies cached splits, then rebuilds the page. Any
        /// exception is caught and ignored, and the board keeps its previous orders. The caller
        /// decides whether a measurement pass follows.
        /// </summary>
        private async Task LoadOrders()
        {
            try
            {
                var url = new Uri(new Uri(NavManager.BaseUri), "api/orders");
                // A null response body becomes an empty list.
                var orders = await Http.GetFromJsonAsync<List<KitchenOrder>>(url) ?? new();

                // ✅ INJECT OPTIMISTIC COPIES for any order still being animated.
                // If the server still has isDone=false, this ensures the
                // "done" class remains for the entire animation window.
                foreach (var id in PendingDoneAnimation)
                {
                    // If the server already dropped an order whose done animation is still
                    // playing, the stored object is added back so its card stays until the
                    // animation ends.
                    if (!orders.Any(o => o.Id == id) && _localSnapshot.TryGetValue(id, out var snap))
                        orders.Add(snap);
                }

                // Orders the server reports as done are dropped unless their animation is still
                // playing.
                var filtered = orders.Where(o => !o.IsDone || PendingDoneAnimation.Contains(o.Id));
              
                if (!StationName.Equals("All", StringComparison.OrdinalIgnoreCase)) 
                { 
                    // An order stays when any one of its items belongs to this station, and the
                    // whole order is kept with all of its items.
                    filtered = filtered.Where(o => o.Items.Any(i => i.Station.Equals(StationName, StringComparison.OrdinalIgnoreCase))); 
                }

                this.FilteredOrders = filtered
                    .ToList();

                // OrderBy is a stable sort, so known orders keep their previous positions and new
                // orders, keyed to int.MaxValue, follow them in server order. For example, a map
                // {A:0, B:1} with a server list C, B, A gives A, B, C.
                this.FilteredOrders = this.FilteredOrders
                    .OrderBy(o => _orderIndexMap.TryGetValue(o.Id, out var idx) ? idx : int.MaxValue)
                    .ToList();

                // Rebuilt from the new list, so orders that left the board drop out of the map.
                CaptureOrderIndexMap();


                // Apply cached splits
                foreach (var o in this.FilteredOrders)
                {
                    // The reload produced new objects, so the selection flag has to be set again
                    // by id.
                    if (o.Id.Equals(this.selectedOrderId))
                        o.IsSelected = true;

                    if (_splitIndexCache.TryGetValue(o.Id, out int cachedSplit))
                    {
                        // For example, a cached split of 3 on a 5-item order that is no longer in
                        // OversizedOrders resets both SplitIndex and the cache to 5.
                        // OversizedOrders covers only orders on the page at the last finalization.
                        if (OversizedOrders.Contains(o.Id) || cachedSplit == o.Items.Count)
                        {
                            // Keep split if order is oversized (measured) OR fits on one card
                            o.SplitIndex = cachedSplit;
                        }
                        else
                        {
                            // Order is no longer oversized, no need for split
                            o.SplitIndex = o.Items.Count;
                            _splitIndexCache[o.Id] = o.Items.Count;
                        }
                    }
                    else
                    {
                        // No cached split = order fits in 1 card (no splits needed)
                        // Use list count to show all items
                        o.SplitIndex = o.Items.Count;
                    }
                }

                // Uses the current _applySplits without the measurement set. OnOrdersChanged and
                // MarkOrderDone change the flags afterwards and rely on the next render to
                // measure.
                RebuildVisibleCards();
                await RebuildAndGroupVisibleCards();
            }
            catch
            {
                // handle gracefully
            }
        }

        /// <summary>
        /// Finalizes the split indices for all orders based on measured item heights.
        /// Ensures order headers and multi-item orders don't overflow card boundaries.
        /// </summary>
        private async Task FinalizeSplitIndicesAsync(int cycleId)
        {
            // Stops when this cycle was already finalized, or when a newer pass has started since
            // the caller captured the id.
            if (_measurementFinalizedForId == cycleId || cycleId != _measurementCycleId)
            {
                return;
            }


            if (_measuredItemHeights.Count == 0)
            {
                return;
            }

            // Recorded before the JS await, so a report arriving during that await does not
            // finalize the same cycle again.
            _measurementFinalizedForId = cycleId;
            _waitingForMeasurements = false;

            var cellH = await JS.InvokeAsync<double>("getGridCellHeight");
            // For example, a cell height of 450 gives (450 - 50) * 0.75 = 300 pixels as the limit
            // for a card's items.
            var maxHeightForSplit = (int)((cellH - 50) * 0.75); // 75% cell height, accounting for padding

            // Clear previous oversized tracking from last finalization
            OversizedOrders.Clear();

            // Calculate average item height (for orders we didn't measure)

            double averageItemHeight = 0.0;
            // Counts items rather than orders, so the average is taken per item. For example,
            // heights [40, 60] and [50] give 150 / 3 = 50.
            int totalMeasured = 0;

            foreach (var kvp in _measuredItemHeights)
            {
                var heights = kvp.Value;
                if (heights != null && heights.Length > 0)
                {
                    averageItemHeight += heights.Sum();
                    totalMeasured += heights.Length;
                }
            }

            averageItemHeight = totalMeasured > 0 ? averageItemHeight / totalMeasured : 0;

            // Apply measured heights to splits
            foreach (var order in PagedOrders)
            {
                // The view reported heights for this order in the current pass.
                if (_measuredItemHeights.TryGetValue(order.Id, out var heights) && heights.Length > 0)
                {
                    // ✅ We have TD measurements for this order - use them

                    int totalHeight = 0;

                    // Stays at the item count when every reported item fits. There may be fewer
                    // reported heights than items.
                    int splitAt = order.Items.Count;
                    for (int i = 0; i < heights.Length; i++)
                    {
                        // Finds the first item whose running total passes the limit. For example,
                        // heights 120, 100 and 90 against 300 give totals 120, 220 and 310, so
                        // splitAt is 2 and the top card holds items 0 and 1. If the first item
                        // alone is over the limit, splitAt is 0, and ExpandOrdersToCards reads 0
                        // as no split.
                        totalHeight += heights[i];

                        bool fits = totalHeight <= maxHeightForSplit;

                        if (!fits)
                        {
                            splitAt = i;
                            break;
                        }
                    }

                    if (splitAt < order.Items.Count)
                    {
                        order.SplitIndex = splitAt;
                        _splitIndexCache[order.Id] = splitAt;
                        OversizedOrders.Add(order.Id);
                    }
                    else
                    {
                        // ✅ SAFEGUARD: If order was split before, keep split
                        if (_splitIndexCache.TryGetValue(order.Id, out var oldSplit) && oldSplit < order.Items.Count)
                        {
                            // Order was split before, keep treating as oversized
                            order.SplitIndex = oldSplit;
                            OversizedOrders.Add(order.Id);
                        }
                        else
                        {
                            // Truly fits on one card
                            order.SplitIndex = order.Items.Count;
                            _splitIndexCache[order.Id] = order.Items.Count;
                        }
                    }
                }

                else if (averageItemHeight > 0)
                {
                    // ✅ FALLBACK: No measurements for this order, use average height estimate
                    // This catches cases where TD measurements failed but we know the order might be oversized
                    // Estimate how many items fit: maxHeightForSplit / averageItemHeight


                    int estimatedSplitIndex = (int)Math.Max(0, Math.Min(
                        order.Items.Count,
                        Math.Floor(maxHeightForSplit / averageItemHeight)
                    ));
                    if (estimatedSplitIndex < order.Items.Count)
                    {
                        // Order will likely overflow - set split
                        order.SplitIndex = estimatedSplitIndex;
                        _splitIndexCache[order.Id] = estimatedSplitIndex;
                        OversizedOrders.Add(order.Id);
                    }
                    else
                    {
                        // Order probably fits, but check cache as fallback
                        if (_splitIndexCache.TryGetValue(order.Id, out var cachedSplit))
                        {
                            // The estimate says the order fits, so any cached split is used as it
                            // stands. Without one, the order shows all its items.
                            order.SplitIndex = cachedSplit;
                        }
                        else
                        {
                            order.SplitIndex = order.Items.Count;
                        }
                    }
                }
                else
                {
                    // ✅ NO DATA: Fall back to cache or show all items

                    if (_splitIndexCache.TryGetValue(order.Id, out var cachedSplit))
                    {
                        order.SplitIndex = cachedSplit;
                    } else
                    {
                        order.SplitIndex = order.Items.Count;
                    }
                }
            }

            // The heights are applied, so no order waits for measurement any more and a later
            // selective rebuild keeps the splits.
            _needsMeasurement.Clear();

            // ✅ FORCE GUARANTEED REBUILD
            _applySplits = layoutConfig?.LayoutMode == "Classic" ? true : false;
            // The measurement set is empty now, so this non-selective rebuild splits every order
            // whose split index is below its item count. _tiledColumns is not regrouped here.
            RebuildVisibleCards();  // Synchronous rebuild
            StateHasChanged();      // Force Blazor to re-render
        }

        /// <summary>
        /// Reports are dropped outside a measurement pass. The expected ids are every order on the
        /// visible cards, including those already cached. Finalization runs here only once each one
        /// has reported. Otherwise the 250 ms timer in BeginMeasurementPassAsync finalizes with the
        /// heights that did arrive.
        /// </summary>
        private async Task OnCardMeasured((string orderId, int[] heights) payload)
        {
            if (!_waitingForMeasurements) return;

            _measuredItemHeights[payload.orderId] = payload.heights;

            var expectedIds = VisibleCards.Select(x => x.Order.Id).ToHashSet();

            bool allArrived = expectedIds.All(id => _measuredItemHeights.ContainsKey(id));

            if (allArrived && _measurementFinalizedForId != _measurementCycleId)
            {
                int id = _measurementCycleId;
                await FinalizeSplitIndicesAsync(id);
            }
        }

        /// <summary>
        /// Handler for the hub's update event. Being async void, its exceptions are not returned to
        /// the event raiser. InvokeAsync moves the work onto the component's dispatcher. Updates
        /// that arrive during a done animation are dropped rather than queued, and the final
        /// LoadOrders in MarkOrderDone brings the board up to date.
        /// </summary>
        private async void OnOrdersChanged(object? sender, EventArgs e)
        {
            await InvokeAsync(async () =>
            {
                if (DateTime.UtcNow < _freezeUntil)
                {
                    return;
                }

                string beforeHash = ComputeVisiblePageHash();
                // The page fingerprint and page count are taken before the reload, to tell
                // afterwards whether the page changed.
                int oldTotalPages = _totalPages;
                await LoadOrders();

                var currentIds = FilteredOrders.Select(o => o.Id).ToHashSet();
                // _lastOrderIds is seeded with the loaded orders, so only orders that arrived
                // since the last event count as new.
                var newOrders = currentIds.Except(_lastOrderIds).ToList();
              
                // The sound plays only for ids that were not on the board at the previous update,
                // and only when sound is not muted. A failing JS call is caught and ignored.
                if (newOrders.Any() && !muteSound)
                {
                    try
                    {
                        await this.JS.InvokeVoidAsync("playStationSound", this._stationSound);
                    }
                    catch (Exception ex)
                    {
                      
                    }

                }
             
                _lastOrderIds = currentIds;
                int newTotalPages = _totalPages;
                // Clamps the page when orders have left. For example, page index 2 with a new
                // total of 2 pages becomes 1.
                _pageIndex = Math.Min(_pageIndex, Math.Max(0, newTotalPages - 1));

                var afterHash = ComputeVisiblePageHash();

                // When the current page's fingerprint and the page count are unchanged, the
                // remeasure is skipped. A render still happens if a change is pending or a new
                // order arrived.
                if (beforeHash == afterHash && oldTotalPages == newTotalPages)
                {
                    // A new order on another page still changes the count and that page.
                    if (this._ordersChanged || newOrders.Any())
                    {
                        StateHasChanged();
                    }
                    return; // Skip the heavy remeasure
                }

                // The page changed, so cards are rebuilt whole and the render that follows starts
                // a measurement pass through OnAfterRenderAsync.
                _ordersChanged = true;
                _applySplits = false;
                RebuildVisibleCards();
                await RebuildAndGroupVisibleCards();

                _ordersChanged = true;
                _applySplits = false;
            
                StateHasChanged();
              
            });
           
            
        }

        /// <summary>
        /// Builds a fingerprint of the current page from each order's id and done flag and each
        /// item's name, status and done flag. Changes to any other field leave it equal.
        /// </summary>
        private string ComputeVisiblePageHash()
        {
            var items = PagedOrders.Select(o =>
            {
                var itemStates = string.Join(",", o.Items.Select(i =>
                    $"{i.ItemName}:{i.Status}:{i.IsDone}"));
                return $"{o.Id}-{o.IsDone}-{itemStates}";
            }).ToArray();


            return string.Join("|", items);
        }

        /// <summary>
        /// Records each order's position in FilteredOrders for the ordering step of the next
        /// LoadOrders.
        /// </summary>
        private void CaptureOrderIndexMap()
        {
            _orderIndexMap.Clear();

            for (int i = 0; i < FilteredOrders.Count; i++)
            {
                _orderIndexMap[FilteredOrders[i].Id] = i;
            }
        }

        /// <summary>
        /// Sets the item's done flag in the local order and re-renders before calling the server.
        /// After a successful PUT it reloads the orders. The item is found by ItemId, so the card
        /// position and item index play no part in the lookup.
        /// </summary>
        private async Task MarkItemDone(string orderId, int itemIndex, string itemId)
        {
            var order = FilteredOrders.FirstOrDefault(o => o.Id == orderId);
            if (order != null)
            {
                var item = order.Items.FirstOrDefault(i => i.ItemId == itemId);
                if (item != null)
                    item.IsDone = true;
            }

            RebuildVisibleCards();
            StateHasChanged();

            var url = new Uri(new Uri(NavManager.BaseUri), $"api/orders/{orderId}/items/{itemId}/done");
            var response = await Http.PutAsync(url, null);

            if (response.IsSuccessStatusCode)
            {
                // Reload to get correct SplitIndex from server
                await LoadOrders();
                // Clears _ordersChanged so the render after this reload does not start a
                // measurement pass.
                _ordersChanged = false;
            }
        }
        /// <summary>
        /// Returns at once for an empty id, for example when Enter is pressed with no order
        /// selected.
        /// </summary>
        private async Task MarkOrderDone(string orderId)
        {
            if (string.IsNullOrEmpty(orderId)) return;

            // Registered before the request — the server's update can reach the board first,
            // and LoadOrders reads PendingDoneAnimation when deciding which completed orders to
            // include, so the order stays for its animation.
            PendingDoneAnimation.Add(orderId);

            var url = new Uri(new Uri(NavManager.BaseUri), $"api/orders/{orderId}/done");
            var response = await Http.PutAsync(url, null);

            // Grab the order before removing
            var order = FilteredOrders.FirstOrDefault(o => o.Id == orderId);
            // When the server refuses, or the order is no longer on the board, the registration is
            // undone and nothing animates.
            if (!response.IsSuccessStatusCode || order == null)
            {
                PendingDoneAnimation.Remove(orderId);
                return;
            }

            // 1. Optimistically update — MUST be isDone=true so a later
            // LoadOrders can't clobber it with a stale server response.
            order.IsDone = true;
            // Set locally from local time, for the recall modal that opens from LastOrderDone.
            order.FinishedTime = DateTime.Now;
            LastOrderDone = order;
            // Hides any open modal, including the one showing this order.
            CloseModal();

            // 2b. Store in local snapshot — LoadOrders reads this when the server
            // no longer returns the order (covers the update + reload endpoint race).
            _localSnapshot[order.Id] = order;

            // 2c. Suppress hub-triggered refreshes for the duration of the
            // animation, so the "done" class stays on the card.
            _freezeUntil = DateTime.UtcNow.AddMilliseconds(2400);

            // 3. Render the done state.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });

            // 4. Wait for the animation to play (2.4s).
            await Task.Delay(2400);

            // 5. Clean up IMMEDIATELY — no second Task.Delay.
            PendingDoneAnimation.Remove(order.Id);
            _localSnapshot.Remove(order.Id);
            // Removal is by reference, so it affects only the object found above.
            this.FilteredOrders.Remove(order);
            _freezeUntil = DateTime.MinValue;

            // 6. Render without the finished order.
            await InvokeAsync(() =>
            {
                // Removing the order can empty the last page, so the index is clamped before
                // rebuilding.
                _pageIndex = Math.Min(_pageIndex, Math.Max(0, _totalPages - 1));
                RebuildVisibleCards();

                StateHasChanged();
            });


            // 7. Background sync — FilteredOrders already has the order removed, so LoadOrders
            // won't re-add it. Just sync split-index cache for the remaining orders.
            await LoadOrders();
            _ordersChanged = true;
            _applySplits = false;
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Moves to the next page unless already on the last. Cards are rebuilt whole with splits
        /// off, and the render that follows measures the new page. The focus call is not awaited.
        /// </summary>
        private async Task NextPage()
        {
            if (_pageIndex < _totalPages - 1)
            {
                _pageIndex++;
                _ordersChanged = true;
                _applySplits = false;
                RebuildVisibleCards();
                await RebuildAndGroupVisibleCards();
                JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
                StateHasChanged();
            }
        }

        /// <summary>
        /// Mirror of NextPage: moves back one page unless on the first.
        /// </summary>
        private async Task PrevPage()
        {
             if (_pageIndex > 0)
            {
                _pageIndex--;
                _ordersChanged = true;
                _applySplits = false;
                RebuildVisibleCards();
                await RebuildAndGroupVisibleCards();
                JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
                StateHasChanged();
            }
        }

        /// <summary>
        /// Stores the station's urgency settings, which are passed unchanged to both grid views and
        /// the selected-order modal.
        /// </summary>
        private async Task LoadUrgencyConfig()
        {
            var url = new Uri(new Uri(NavManager.BaseUri), "/api/stations/urgency?alias=" + Uri.EscapeDataString(StationName));
            var resp = await Http.GetFromJsonAsync<UrgencyConfigDto>(url);
            this.urgencyConfig = resp;
        }

        /// <summary>
        /// Always ends with Classic for the current station. The browser's saved layout replaces it
        /// after the first render in OnAfterRenderAsync.
        /// </summary>
        private async Task LoadLayoutConfig()
        {
            try
            {
                this.layoutConfig = GetDefaultConfig(this.StationName);
            }
            catch
            {
                this.layoutConfig = new StationLayoutConfig
                {
                    StationAlias = this.StationName,
                    LayoutMode = "Classic"
                };
            }
        }

        private StationLayoutConfig GetDefaultConfig(string alias)
        {
            return new StationLayoutConfig
            {
                StationAlias = alias,
                LayoutMode = "Classic" // Default to Classic
            };
        }

        /// <summary>
        /// forceLoad makes the browser fetch the page again, which ends this circuit and starts a
        /// new component.
        /// </summary>
        void ReloadPage()
        {
            NavManager.NavigateTo(NavManager.Uri, forceLoad: true);
             JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }

        /// <summary>
        /// Saves the new layout in the browser, updates both layout fields and clamps the page. For
        /// example, with 4 columns and 9 cards on the third page in Classic, Tiled holds 8 per
        /// page, so 2 pages remain and the index becomes 1. Setting _ordersChanged lets
        /// OnAfterRenderAsync rebuild and regroup after this render.
        /// </summary>
        private async Task ChangeLayoutMode()
        {
            // Toggle layout mode
            string newLayout = layoutMode == "Classic" ? "Tiled" : "Classic";

            // Persist layout preference
            await JS.InvokeVoidAsync("setLayoutConfig", newLayout);

            // Update state
            layoutMode = newLayout;
            layoutConfig.LayoutMode = layoutMode;
            // Tiled holds twice the cards a page, so the last page may now lie past the end.
            _pageIndex = Math.Min(_pageIndex, Math.Max(0, _totalPages - 1));

            // Refresh view
            _ordersChanged = true;
            StateHasChanged();

            JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }

        /// <summary>
        /// Only the new-order sound in OnOrdersChanged reads this flag, and it is not saved across
        /// reloads.
        /// </summary>
        private void MuteSound()
        {
            muteSound = !muteSound;
            JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }
        /// <summary>
        /// The stored station choice is removed before navigating, so the root page does not find
        /// it in localStorage.
        /// </summary>
        private async Task ChangeStation()
        {
            await JS.InvokeVoidAsync("localStorage.removeItem", "selectedStation");
            NavManager.NavigateTo("/", forceLoad: false);
        }

       

        /// <summary>
        /// Steps the scale by 0.1 within 0.8 to 1.9. An increment is allowed while at 1.8 or below,
        /// and a decrement while above 0.8. 0.1f converted to double is slightly more than 0.1, and
        /// rounding to one decimal removes that drift. Only the scale is sent to the browser here.
        /// Columns change only when JS calls OnFontScaleChangedFromJs.
        /// </summary>
        private async Task FontScaleChange(string param)
        {
            if (param.Equals("increment"))
            {
                if (fontScale <= 1.8f)
                    fontScale += 0.1f;

            }
            else
            {
                if (fontScale > 0.8f)
                    fontScale -= 0.1f;
            }

            fontScale = Math.Round(fontScale, 1);

            await JS.InvokeVoidAsync("setFontScale", fontScale);
         }


        /// <summary>
        /// Parses with the invariant culture, so "1.2" is read the same in every locale. A value
        /// that does not parse is ignored.
        /// </summary>
        private async Task OnFontScaleChanged(ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            {
                fontScale = v;
                await JS.InvokeVoidAsync("setFontScale", fontScale);
            }

        }

        /// <summary>
        /// The name in the attribute is the one the browser must use when calling through the
        /// registered object reference.
        /// </summary>
        [JSInvokable("OnFontScaleChangedFromJs")]
        public void OnFontScaleChangedFromJs(int columns)
        {
            this._columns = columns;
            // The page size follows the columns: the next render rebuilds the page's cards.
            _pageIndex = Math.Min(_pageIndex, Math.Max(0, _totalPages - 1));
            _ordersChanged = true;
            StateHasChanged();          // repaint grid with new columns
        }

        /// <summary>
        /// Expands all orders into cards, takes the current page's slice and numbers it. For
        /// example, with a page size of 4, page index 1 takes cards 4 through 7. Numbering sets
        /// CardIndex on the orders, which SelectCard and ViewOrder look up.
        /// </summary>
        private List<RenderCard> GetPageCards(bool applySplits, HashSet<string>? needsMeasure = null)
        {

            var cards = ExpandOrdersToCards(this.FilteredOrders, applySplits, needsMeasure)
                .ToList();

            var startCard = (_pageIndex * _pageSize);

            var pagedCards = cards
                .Skip(startCard)
                .Take(_pageSize)
                .ToList();
            SetCardIndexes(pagedCards);
            return pagedCards;
        }


        // ✅ Expand orders into cards (1 or 2)
        private IEnumerable<RenderCard> ExpandOrdersToCards(
            IEnumerable<KitchenOrder> orders,
            bool applySplits,
            HashSet<string>? needsMeasure = null)
        {
            foreach (var o in orders)
            {
                // A split index of zero or less means the order has none, and all items count as
                // fitting.
                int split = (o.SplitIndex > 0 ? o.SplitIndex : o.Items.Count);
                bool isNeedsMeasure = needsMeasure != null &&
                                      needsMeasure.Contains(o.Id);

                // For example, a 5-item order with split index 3 yields a Top and a Bottom card
                // when splits apply and it is not waiting to be measured. Which items each half
                // lists depends on the view reading SplitIndex.
                if (applySplits && !isNeedsMeasure && split < o.Items.Count)
                {
                    yield return new RenderCard(o, "Top");
                    yield return new RenderCard(o, "Bottom");
                }
                else
                {
                    yield return new RenderCard(o, "Full");
                }
            }

        }


        /// <summary>
        /// Marks every item of the stored finished order as done before showing it in the recall
        /// modal. Nothing happens when no order has been finished since the page loaded.
        /// </summary>
        private void OpenLastOrderDone()
        {
            if (LastOrderDone != null)
            {
                LastOrderDone.Items.ForEach(i => i.IsDone = true);
                this.ShowLastOrderDone = true;
            }

            JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }
        /// <summary>
        /// Does nothing while the selected-order modal is open. Otherwise it selects the order
        /// through the number SetCardIndexes gave it on the current page, and opens the modal only
        /// if that selection succeeded.
        /// </summary>
        private async Task ViewOrder(string orderId)
        {
            if (ShowSelectedOrder)
                return;

            var currentOrderDone = this.PagedOrders.Where(o => o.Id.Equals(orderId)).FirstOrDefault();

            if (currentOrderDone != null)
            {
                this.SelectCard(currentOrderDone.CardIndex.ToString());
                if (currentSelectedCard != null)
                    this.ShowSelectedOrder = true;
                StateHasChanged();
            }


            await JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }
        /// <summary>
        /// Closes all three modals at once and returns focus to the card wrapper, without awaiting
        /// the JS call.
        /// </summary>
        private void CloseModal()
        {
            this.ShowLastOrderDone = false;
            this.ShowSelectedOrder = false;
            this.OpenHelp = false;
            JS.InvokeVoidAsync("setFocusToElement", "main-card-wrapper");
        }


        /// <summary>
        /// Numbers the page's cards from 1, skipping Bottom halves, so each order has one number to
        /// match keys 1 to 9. For example, Full, Top, Bottom, Full get 1, 2, none and 3. A Bottom
        /// card that opens a page leaves its order's number unchanged, and the next order gets 1.
        /// </summary>
        private void SetCardIndexes(List<RenderCard> cards)
        {
            int diff = 0;
            for (int i = 0; i < cards.Count; i++)
            {

                if (!cards[i].Half.Equals("Bottom"))
                { 
                    cards[i].Order.CardIndex = (i + 1) - diff;
                    
                }
                else
                {
                    diff++;
                }
             
                  

            }
        }

        /// <summary>
        /// Clears the selection on every visible card, then selects the non-Bottom card whose order
        /// has the given number and puts the item cursor on its first item. When no card matches,
        /// both the selection and the cursor are cleared. A number that does not parse throws, the
        /// exception is caught, and the state stays as it was.
        /// </summary>
        private void SelectCard(string number)
        {

            try
            {
                if (this.VisibleCards.Any())
                {
                    foreach (var order in this.VisibleCards)
                    {
                        order.Order.IsSelected = false;
                    }

                    int index = Convert.ToInt32(number);
                    var selected = this.VisibleCards.Where(c =>
                        c.Half != "Bottom" &&
                        c.Order.CardIndex == index
                    ).FirstOrDefault();

                    if (selected != null)
                    {
                        currentSelectedCard = selected;
                        selected.Order.IsSelected = true;
                        selectedOrderId = selected.Order.Id;
                    }
                    else
                    {
                        selectedOrderId = "";
                        currentSelectedCard = null;
                    }
                  
                    if (selected != null)
                    {
                        currentSelectedCard = selected;
                        selected.Order.IsSelected = true;
                        selectedOrderId = selected.Order.Id;
                        currentItemIndex = 0;
                    }
                    else
                    {
                        selectedOrderId = "";
                        currentSelectedCard = null;
                        currentItemIndex = -1;
                    }
                }
                else
                {
                    this.selectedOrderId = "";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps keys to actions: digits select cards, Enter finishes the selected order, the page
        /// and arrow keys page through or move the item cursor, Space toggles the item at the
        /// cursor, * opens the selected order, and Backspace closes the modals. As an async void
        /// method it is wrapped as a plain action, so Blazor re-renders when its synchronous part
        /// returns. Changes after an await show only if the called method renders them itself.
        /// </summary>
        private async void HandleKeyDown(KeyboardEventArgs args)
        {
            // Handle key events here
            switch (args.Key)
            {
                case "1":
                    SelectCard("1");
                    break;
                case "2":
                    SelectCard("2");
                    break;
                case "3":
                    SelectCard("3");
                    break;
                case "4":
                    SelectCard("4");
                    break;
                case "5":
                    SelectCard("5");
                    break;
                case "6":
                    SelectCard("6");
                    break;
                case "7":
                    SelectCard("7");
                    break;
                case "8":
                    SelectCard("8");
                    break;
                case "9":
                    SelectCard("9");
                    break;
                case "Enter":
                    await MarkOrderDone(selectedOrderId);
                    break;
                case "PageUp":
                    await PrevPage();
                    break;
                case "PageDown":
                    await NextPage();
                    break;
                case "ArrowLeft":
                    await PrevPage();
                    break;
                case "ArrowRight":
                    await NextPage();
                    break;
                case "ArrowDown":
                    MoveToNextItem();
                    break;
                case "ArrowUp":
                    MoveToPreviousItem();
                    break;
                case " ":
                    await MarkItems();
                    break;
                case "*":
                    if (currentSelectedCard == null) break;
                    this.ShowSelectedOrder = true;
                    break;
                case "Backspace":
                    this.CloseModal();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Toggles the done flag of the item under the cursor, sends it through MarkItemDone, then
        /// advances the cursor and scrolls it into view. Delayed items are left unchanged and the
        /// cursor does not move. With 3 items, a cursor at 2 wraps to 0.
        /// </summary>
        private async Task MarkItems()
        {
            if (currentSelectedCard == null || currentItemIndex < 0) return;

            var items = currentSelectedCard.Order.Items;
            if (currentItemIndex >= items.Count) return;

            var currentItem = items[currentItemIndex];

            if (currentItem.Status == KitchenItemStatus.Delayed)
            {
                return; // do NOT toggle
            }

            // ✅ If not done → mark item done
            if (!currentItem.IsDone)
            {
                currentItem.IsDone = true;

                await MarkItemDone(
                   currentSelectedCard.Order.Id,
                   currentItemIndex,
                   currentItem.ItemId
                );
            }
            else
            {
                // ✅ If already done → undo
                currentItem.IsDone = false;

                await MarkItemDone(
                   currentSelectedCard.Order.Id,
                   currentItemIndex,
                   currentItem.ItemId
                );
            }

            currentItemIndex++;

            // ✅ Loop cursor back to first item
            if (currentItemIndex >= items.Count)
            {
                currentItemIndex = 0;
            }

            // ✅ Scroll cursor into view
            var cardId = "item-" + items[currentItemIndex].ItemId;
            await JS.InvokeVoidAsync("scrollItemIntoView", cardId);
        }

        /// <summary>
        /// Advances the cursor and wraps past the end. With 4 items, 3 becomes 0. The item's
        /// element id is "item-" followed by its ItemId.
        /// </summary>
        private async void MoveToNextItem()
        {
            if (currentSelectedCard == null)
                return;

            var items = currentSelectedCard.Order.Items;
            if (items.Count == 0) return;

            currentItemIndex++;
            if (currentItemIndex >= items.Count)
                currentItemIndex = 0;

            // ✅ for scrolling the cursor
            var cardId = "item-" + items[currentItemIndex].ItemId;
            await JS.InvokeVoidAsync("scrollItemIntoView", cardId);
        }

        /// <summary>
        /// Moves the cursor back and wraps to the last item. With 4 items, 0 becomes 3.
        /// </summary>
        private async void MoveToPreviousItem()
        {
            if (currentSelectedCard == null)
                return;

            var items = currentSelectedCard.Order.Items;
            if (items.Count == 0) return;

            currentItemIndex--;
            if (currentItemIndex < 0)
                currentItemIndex = items.Count - 1;

            // ✅ for scrolling the cursor
            var cardId = "item-" + items[currentItemIndex].ItemId;
            await JS.InvokeVoidAsync("scrollItemIntoView", cardId);
        }

        /// <summary>
        /// Flips only after the service call returns, and is not read back from the browser.
        /// </summary>
        private bool IsFullScreen = false;
        private async Task ToggleFullScreen()
        {
            await this.FullScreenService.Toggle();
            IsFullScreen = !IsFullScreen;
        }

        /// <summary>
        /// Shows the help modal. CloseModal hides it.
        /// </summary>
        private void ShowHelp()
        {
            this.OpenHelp = true;
        }

        /// <summary>
        /// Fills two cards per column and moves on, wrapping to column 0 after the last column.
        /// With 2 columns and 5 cards, column 0 gets cards 1, 2 and 5. Done orders are skipped
        /// unless their animation is playing. PreviousColumn and PreviousRow record each card's
        /// slot.
        /// </summary>
        private void GroupCardsIntoColumns(
       List<RenderCard> cards,
       int columns)
        {
            _tiledColumns = Enumerable.Range(0, columns)
                .Select(_ => new List<RenderCard>())
                .ToList();

            int col = 0;
            int row = 0;

            foreach (var card in cards)
            {
                // ✅ SKIP cards that are done AND NOT pending animation
                if (card.Order.IsDone && !PendingDoneAnimation.Contains(card.Order.Id))
                    continue;

                _tiledColumns[col].Add(card);

                card.PreviousColumn = col;
                card.PreviousRow = row;

                row++;

                if (row >= 2)   // max items per column
                {
                    row = 0;
                    col++;
                    if (col >= columns)
                        col = 0;
                }
            }
        }

        /// <summary>
        /// Fills each column with two cards before moving to the next. The move happens only when a
        /// column reaches exactly two, so after wrapping, all remaining cards land in column 0. A
        /// Tiled page holds at most columns * 2 unsplit cards, so it never reaches the wrap. Done
        /// cards are skipped unless animating, and the row stored is the card's position in its
        /// column.
        /// </summary>
        private void GroupCardsIntoTwoRowColumns(
    List<RenderCard> cards,
    int columns)
        {
            // ✅ Initialize columns with capacity
            _tiledColumns = Enumerable.Range(0, columns)
                .Select(_ => new List<RenderCard>())
                .ToList();

            int col = 0;

            foreach (var card in cards)
            {
                if (card.Order.IsDone && !PendingDoneAnimation.Contains(card.Order.Id))
                    continue;

                _tiledColumns[col].Add(card);
                card.PreviousColumn = col;
                card.PreviousRow = _tiledColumns[col].Count - 1;

                if (_tiledColumns[col].Count == 2)  
                    col++;

                if (col >= columns)
                    col = 0;
            }
        }

        /// <summary>
        /// Regroups VisibleCards into columns only in Tiled mode. Classic reads VisibleCards
        /// directly, so nothing is done for it.
        /// </summary>
        private async Task RebuildAndGroupVisibleCards()
        {
            if (layoutConfig?.LayoutMode == "Tiled")
            {
                // Get viewport dimensions
                var cellH = await JS.InvokeAsync<double>("getGridCellHeight");

                // ✅ Split at 75% of cell height (accounting for 1rem padding)
                var maxHeightForSplit = (int)((cellH - 50 - 0) * 0.75);

                GroupCardsIntoTwoRowColumns(
                    VisibleCards,
                    this._columns / 1);
            }
        }

        /// <summary>
        /// Detaches the handler before disposing the hub client, then releases the JS reference so
        /// the browser can no longer call this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            HubClient.OrdersUpdated -= OnOrdersChanged;
            await HubClient.DisposeAsync();

            _selfRef?.Dispose();
        }

        /// <summary>
        /// Supplies the InteractiveServer render mode to the attribute placed on this class.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }

}
