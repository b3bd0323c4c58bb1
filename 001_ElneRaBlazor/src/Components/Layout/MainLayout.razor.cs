/*
 * Wraps every routed page in a BootstrapBlazorRoot component, with the page body inside a main
 * element, and adds a hidden error panel after it.
 */
using Microsoft.AspNetCore.Components;


namespace ElneRa.Blazor.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::BootstrapBlazor.Components.BootstrapBlazorRoot>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.OpenElement(2, "main");
                __builder2.AddAttribute(3, "b-xk3lqwx8sd");
                // Body is the content of the page that the router picked for this layout.
                __builder2.AddContent(4, Body);
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n\r\n");
            // Blazor shows the element with id blazor-error-ui when an unhandled error occurs, and
            // the Reload link goes to the app's base path.
            __builder.AddMarkupContent(6, "<div id=\"blazor-error-ui\" data-nosnippet b-xk3lqwx8sd>\r\n    An unhandled error has occurred.\r\n    <a href=\".\" class=\"reload\" b-xk3lqwx8sd>Reload</a>\r\n    <span class=\"dismiss\" b-xk3lqwx8sd>🗙</span></div>");
        }
    }
}
