/*
 * Start page that fetches a JSON list of station names from api/stations and shows one button per
 * station. Choosing a station saves it in localStorage under selectedStation and navigates to
 * /orders, passing the name as an escaped query value. After the first render at which stations
 * have loaded, a saved station is checked once. If it is still listed, the page redirects to it.
 * Otherwise the key is removed and a warning is shown.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ElneRa.Blazor.Components.Pages;

[Microsoft.AspNetCore.Components.Route("/")]
[Home.InteractiveServerRenderMode]
public class Home : ComponentBase
{
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<ElneRa.Blazor.Resx.Resources> localizer { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private HttpClient Http { get; set; } = null!;

    /// <summary>
    /// Null means not loaded yet, and the Loading text is rendered instead of buttons.
    /// </summary>
    private List<string>? stations;
    private string? toastMessage;
    /// <summary>
    /// A separate flag is needed because the first render can happen before the fetch finishes. The
    /// firstRender parameter would already be false once stations arrive.
    /// </summary>
    private bool _firstRender = true;
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, localizer["Home"]);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.AddMarkupContent(4, "<h2 class=\"m-3\">JaltaNo KDS (Kitchen Display System)</h2>\r\n\r\n");
        __builder.OpenElement(5, "h3");
        __builder.AddAttribute(6, "class", "m-3");
        __builder.AddContent(7, localizer["SelectStation"]);
        __builder.CloseElement();

        if (toastMessage != null)
        {
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "alert alert-warning m-3");
            __builder.AddContent(18, toastMessage);
            __builder.CloseElement();
        }

        if (stations == null)
        {
            __builder.OpenElement(8, "p");
            __builder.AddContent(9, localizer["Loading"]);
            __builder.CloseElement();
        }
        else
        {
            foreach (var station in stations)
            {
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                __builder.AddAttribute(12, "style", "width:120px;");
                __builder.AddAttribute(13, "class", "btn btn-primary btn-lg m-2");
                // Each foreach iteration has its own station variable, so each button's lambda
                // passes its own name.
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectStation(station)));
                __builder.AddContent(15, station);
                __builder.CloseElement();
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Resolving against the base URI keeps the call under the app's path. For example, a base
        // of /app/ gives /app/api/stations.
        var baseUri = new Uri(NavManager.BaseUri);
        var url = new Uri(baseUri, "api/stations");
        // GetFromJsonAsync throws on a non-success status, and the exception leaves
        // OnInitializedAsync unhandled.
        var result = await Http.GetFromJsonAsync<List<string>>(url);
        stations = result;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_firstRender && stations != null)
        {
            // Cleared before any await, so re-renders during the JavaScript calls do not run the
            // check again.
            _firstRender = false;
            
            // Check for saved station first
            var savedStation = await JS.InvokeAsync<string?>("localStorage.getItem", "selectedStation");
            // A null or empty value means no station was saved, and the page stays on the list.
            if (!string.IsNullOrEmpty(savedStation))
            {
                // Validate against available stations
                if (stations != null && stations.Contains(savedStation))
                {
                    // Station exists, navigate
                    NavManager.NavigateTo($"/orders?station={Uri.EscapeDataString(savedStation)}");
                }
                else
                {
                    // Station no longer exists - clear and show message
                    await JS.InvokeVoidAsync("localStorage.removeItem", "selectedStation");
                    // Never cleared afterwards, so the warning stays for the component's lifetime.
                    toastMessage = $"Station '{savedStation}' is no longer available. Please select again.";
                    // Changes made in OnAfterRenderAsync do not re-render by themselves. This call
                    // shows the warning.
                    StateHasChanged();
                }
            }
        }
    }

    private async Task SelectStation(string station)
    {
        // Saved before navigating so the next visit to this page redirects automatically.
        await JS.InvokeVoidAsync("localStorage.setItem", "selectedStation", station);
        // Escaping keeps names with spaces or symbols intact. For example, "Grill & Fry" becomes
        // "Grill%20%26%20Fry".
        NavManager.NavigateTo($"/orders?station={Uri.EscapeDataString(station)}");
    }

    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
