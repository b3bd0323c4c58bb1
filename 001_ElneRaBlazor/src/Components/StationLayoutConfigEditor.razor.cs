/*
 * Page at /station-layout for editing one station's layout settings. On initialization it fetches
 * a StationLayoutConfig from api/stations/config with the alias Entrees, and shows a loading
 * message until the data arrives. The alias text box and the layout select are then bound directly
 * to that object. Save sends the whole object back with a PUT to the same endpoint.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using ElneRa.Shared;

namespace ElneRa.Blazor.Components;

[Route("/station-layout")]
[StationLayoutConfigEditor.InteractiveServerRenderModeAttribute]
public class StationLayoutConfigEditor : ComponentBase
{
    /// <summary>
    /// Null until the GET completes. The render returns early on null, so no bound field is read
    /// before the data exists.
    /// </summary>
    private StationLayoutConfig? config;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    [Inject]
    private HttpClient Http { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h2>🛠 Station Layout Configuration</h2>");

        if (config == null)
        {
            __builder.AddMarkupContent(1, "<p>Loading configuration...</p>");
            return;
        }

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "config-form");
        __builder.AddMarkupContent(4, "<label>Station Alias:</label>\r\n        ");
        __builder.OpenElement(5, "input");
        __builder.AddAttribute(6, "class", "input-text");
        __builder.AddAttribute(7, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(config.StationAlias));
        // On the change event the binder writes the new text into config, and the value attribute
        // shows it on the next render.
        __builder.AddAttribute(8, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, (string __value) => config.StationAlias = __value, config.StationAlias));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n\r\n        ");
        __builder.AddMarkupContent(10, "<label>Layout Mode:</label>\r\n        ");
        __builder.OpenElement(11, "select");
        __builder.AddAttribute(12, "class", "input-select");
        __builder.AddAttribute(13, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(config.LayoutMode));
        __builder.AddAttribute(14, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, (string __value) => config.LayoutMode = __value, config.LayoutMode));
        __builder.SetUpdatesAttributeName("value");
        // The select offers exactly two LayoutMode values, Tiled and Classic.
        __builder.OpenElement(15, "option");
        __builder.AddAttribute(16, "value", "Tiled");
        __builder.AddContent(17, "Tiled - Most tickets on screen");
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n            ");
        __builder.OpenElement(19, "option");
        __builder.AddAttribute(20, "value", "Classic");
        __builder.AddContent(21, "Classic - Simple, clean");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\r\n\r\n        ");
        __builder.OpenElement(23, "button");
        __builder.AddAttribute(24, "class", "btn-save");
        __builder.AddAttribute(25, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveConfig));
        __builder.AddMarkupContent(26, "💾 Save Configuration");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        string alias = "Entrees";
        // ToAbsoluteUri resolves the relative path against the app's base URI, so the request goes
        // to the host that serves the page.
        config = await Http.GetFromJsonAsync<StationLayoutConfig>(
            NavManager.ToAbsoluteUri($"api/stations/config?alias={alias}"));
    }

    private async Task SaveConfig()
    {
        // Sends config as JSON, including every edit the bindings have already written into it.
        await Http.PutAsJsonAsync(
            NavManager.ToAbsoluteUri("api/stations/config"), config);
    }

    /// <summary>
    /// Marks the component for interactive server rendering. Without interactivity, the change and
    /// click handlers would not run.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
