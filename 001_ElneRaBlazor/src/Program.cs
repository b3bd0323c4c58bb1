/*
 * Configures and starts the Blazor Server host. It registers interactive Razor components,
 * BootstrapBlazor, localization, HttpClient and a scoped OrderHubClient, then builds the request
 * pipeline and maps the App root component with server interactivity.
 */
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components.Endpoints;
using Microsoft.AspNetCore.Components.Server;
using ElneRa.Blazor.Components;
using ElneRa.Blazor.Services;
using ElneRa.Shared;

public class Program
{
    static void Main(string[] args)
    {
        // Setting the web root from the binary's own directory lets static assets load even when
        // the process starts from another working directory.
        var options = new WebApplicationOptions()
        {
            WebRootPath = System.IO.Path.Combine(AppContext.BaseDirectory, "wwwroot")
        };

        var builder = WebApplication.CreateBuilder(options);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        builder.Services.AddBootstrapBlazor();
        builder.Services.AddLocalization();
        builder.Services.AddHttpClient();
        // Scoped gives one instance per interactive server circuit.
        builder.Services.AddScoped<OrderHubClient>();
        var app = builder.Build();

        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error", createScopeForErrors: true);
            app.UseHsts();
        }

        app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        app.Run();
    }
}
