/*
 * Static page at /not-found, rendered inside MainLayout, showing a heading and an apology line,
 * with no state or interactivity.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ElneRa.Blazor.Components.Pages;

[Microsoft.AspNetCore.Components.Layout(typeof(Components.Layout.MainLayout))]
[Microsoft.AspNetCore.Components.Route("/not-found")]
public class NotFound : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h3>Not Found</h3>\r\n");
        __builder.AddMarkupContent(1, "<p>Sorry, the content you are looking for does not exist.</p>");
    }
}
