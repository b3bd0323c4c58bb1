/*
 * Renders a module script tag and a fixed dialog holding a rejoin animation, status paragraphs and
 * Retry and Resume buttons, each marked by a class naming one connection state. The component
 * keeps no state and runs no logic; it only emits markup, and which paragraph is shown is not
 * decided here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ElneRa.Blazor.Components.Layout;

public class ReconnectModal : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "script");
        __builder.AddAttribute(1, "type", "module");
        // Assets maps the logical script path to the URL the app actually serves, which may differ
        // from the path written here.
        __builder.AddAttribute(2, "src", Assets["Components/Layout/ReconnectModal.razor.js"]);
        // The value-less attribute is a scope token, and the same token is on every element in the
        // dialog markup below, so scoped CSS rules match them.
        __builder.AddAttribute(3, "b-akqf36t3k5");
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        // Sent as one static markup block. Only the two buttons and the seconds span carry ids;
        // the rest are found by class.
        __builder.AddMarkupContent(5, "<dialog id=\"components-reconnect-modal\" data-nosnippet b-akqf36t3k5><div class=\"components-reconnect-container\" b-akqf36t3k5><div class=\"components-rejoining-animation\" aria-hidden=\"true\" b-akqf36t3k5><div b-akqf36t3k5></div>\r\n            <div b-akqf36t3k5></div></div>\r\n        <p class=\"components-reconnect-first-attempt-visible\" b-akqf36t3k5>\r\n            Rejoining the server...\r\n        </p>\r\n        <p class=\"components-reconnect-repeated-attempt-visible\" b-akqf36t3k5>\r\n            Rejoin failed... trying again in <span id=\"components-seconds-to-next-attempt\" b-akqf36t3k5></span> seconds.\r\n        </p>\r\n        <p class=\"components-reconnect-failed-visible\" b-akqf36t3k5>\r\n            Failed to rejoin.<br b-akqf36t3k5>Please retry or reload the page.\r\n        </p>\r\n        <button id=\"components-reconnect-button\" class=\"components-reconnect-failed-visible\" b-akqf36t3k5>\r\n            Retry\r\n        </button>\r\n        <p class=\"components-pause-visible\" b-akqf36t3k5>\r\n            The session has been paused by the server.\r\n        </p>\r\n        <button id=\"components-resume-button\" class=\"components-pause-visible\" b-akqf36t3k5>\r\n            Resume\r\n        </button>\r\n        <p class=\"components-resume-failed-visible\" b-akqf36t3k5>\r\n            Failed to resume the session.<br b-akqf36t3k5>Please reload the page.\r\n        </p></div></dialog>");
    }
}
