using SplitterExample.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's and the framework's static files from the build output under dotnet run.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
