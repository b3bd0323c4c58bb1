/*
 * Sets up routing for the app. The Router finds routable components in the assembly that holds
 * Program and renders a match through RouteView, which uses MainLayout for pages that name no
 * layout. When no route matches, it falls back to the NotFound page. After each navigation,
 * FocusOnNavigate moves focus to the new page's first h1.
 */
using Microsoft.AspNetCore.Components;
using System.Reflection;
using ElneRa.Blazor.Components.Pages;

namespace ElneRa.Blazor.Components
{
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
            // Only components compiled into this assembly are found, because no
            // AdditionalAssemblies are given.
            __builder.AddComponentParameter(1, "AppAssembly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(Program).Assembly));
            __builder.AddComponentParameter(2, "NotFoundPage", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::ElneRa.Blazor.Components.Pages.NotFound)));
            __builder.AddAttribute(3, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((global::Microsoft.AspNetCore.Components.RouteData routeData) => (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(4);
                __builder2.AddComponentParameter(5, "RouteData", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
                // A page that declares its own layout overrides this default.
                __builder2.AddComponentParameter(6, "DefaultLayout", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::ElneRa.Blazor.Components.Layout.MainLayout)));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n        ");
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(8);
                __builder2.AddComponentParameter(9, "RouteData", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
                // Focus goes to the first element that matches the CSS selector h1, so a page
                // without an h1 gets no focus move.
                __builder2.AddComponentParameter(10, "Selector", (object)"h1");
                __builder2.CloseComponent();
            })));
            __builder.CloseComponent();
        }
    }
}
