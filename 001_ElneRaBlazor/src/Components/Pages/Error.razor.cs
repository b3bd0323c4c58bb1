using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;

namespace ElneRa.Blazor.Components.Pages;

/// <summary>
/// Answers /Error, where Program's exception handler sends an unhandled error outside
/// Development. It renders statically, since the browser still shows the failed address.
/// </summary>
[Microsoft.AspNetCore.Components.Route("/Error")]
[ExcludeFromInteractiveRouting]
public class Error : ComponentBase
{
    [CascadingParameter] private HttpContext? HttpContext { get; set; }

    private string? RequestId => Activity.Current?.Id ?? HttpContext?.TraceIdentifier;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h1 class=\"text-danger\">Error.</h1>\r\n");
        __builder.AddMarkupContent(1, "<h2 class=\"text-danger\">An error occurred while processing your request.</h2>\r\n");
        if (!string.IsNullOrEmpty(RequestId))
        {
            __builder.OpenElement(2, "p");
            __builder.AddMarkupContent(3, "<strong>Request ID:</strong> ");
            __builder.OpenElement(4, "code");
            __builder.AddContent(5, RequestId);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
