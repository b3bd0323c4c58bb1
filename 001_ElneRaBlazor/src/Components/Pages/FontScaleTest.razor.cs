/*
 * Interactive server test page whose range slider, from 0.8 to 1.6 in steps of 0.1, sets a font
 * scale pushed to JavaScript through setFontScale. On the first render it registers a .NET
 * reference with JavaScript, reads the current scale with getFontScale and sends it straight back.
 * JavaScript can call OnFontScaleChangedFromJs, which only re-renders. The reference is released
 * in Dispose. The page also carries static Bootstrap collapse markup driven by data-bs-toggle
 * attributes.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ElneRa.Blazor.Components.Pages;

[Microsoft.AspNetCore.Components.Route("/fontscale-test")]
[FontScaleTest.InteractiveServerRenderMode]
public class FontScaleTest : ComponentBase, IDisposable
{
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
    
    private DotNetObjectReference<FontScaleTest>? _selfRef;
    /// <summary>
    /// Holds 1.0 until the first-render call to getFontScale replaces it.
    /// </summary>
    private double fontScale = 1.0;
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h3>Font Scale Test</h3>\r\n\r\n");
        __builder.AddMarkupContent(1, "<div class=\"test-card\"><p>This text should grow/shrink with the slider.</p></div>\r\n\r\n");
        __builder.OpenElement(2, "input");
        __builder.AddAttribute(3, "type", "range");
        __builder.AddAttribute(4, "min", "0.8");
        __builder.AddAttribute(5, "max", "1.6");
        __builder.AddAttribute(6, "step", "0.1");
        // Invariant culture keeps the attribute as "1.2" rather than "1,2" under a comma-decimal
        // server culture.
        __builder.AddAttribute(7, "value", fontScale.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(8, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnFontScaleChanged));
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n");
        __builder.OpenElement(10, "span");
        // Rendered through the value's default string conversion, not the invariant format used
        // for the attribute.
        __builder.AddContent(11, fontScale);
        __builder.AddMarkupContent(12, " ×");
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n\r\n");
        __builder.AddMarkupContent(14, "<p><a class=\"btn btn-primary\" data-bs-toggle=\"collapse\" href=\"#collapseExample\" role=\"button\" aria-expanded=\"false\" aria-controls=\"collapseExample\">\r\n        Link with href\r\n    </a>\r\n    <button class=\"btn btn-primary\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseExample\" aria-expanded=\"false\" aria-controls=\"collapseExample\">\r\n        Button with data-bs-target\r\n    </button></p>\r\n");
        __builder.AddMarkupContent(15, "<div class=\"collapse\" id=\"collapseExample\"><div class=\"card card-body\">\r\n        Some placeholder content for the collapse component. This panel is hidden by default but revealed when the user activates the relevant trigger.\r\n    </div></div>");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once, so the reference is created and registered a single time.
        if (firstRender)
        {
            // Kept in a field so Dispose can release it.
            _selfRef = DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("registerFontScaleHandler", _selfRef);
            var scale = await JS.InvokeAsync<double>("getFontScale");
            fontScale = scale;
            // Sends the scale just read back to JavaScript, applying it on load.
            await JS.InvokeVoidAsync("setFontScale", fontScale);
        }
    }

    private async Task OnFontScaleChanged(ChangeEventArgs e)
    {
        // If the text does not parse as a number, the scale stays as it was. The slider sends a
        // dot-decimal value whatever the server's culture.
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var newScale))
        {
            // Not clamped here. Only the slider's min and max limit the range.
            fontScale = newScale;
            await JS.InvokeVoidAsync("setFontScale", fontScale);
        }
    }
    
    /// <summary>
    /// Callable from JavaScript under the name in the attribute. It re-renders without changing
    /// fontScale.
    /// </summary>
    [Microsoft.JSInterop.JSInvokable("OnFontScaleChangedFromJs")]
    public void OnFontScaleChangedFromJs(int columns)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        // Null-conditional because the reference exists only after the first render has run.
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Nested attribute that gives the class-level attribute the interactive server render mode.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
