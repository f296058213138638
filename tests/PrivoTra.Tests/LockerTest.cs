using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using PrivoTra.Client.Cliente;

namespace PrivoTra.Tests;

// The pages with the program's own services, over an HttpClient to the stand-in locker server run in-process.
public abstract class LockerTest : BunitContext
{
    protected readonly WebApplicationFactory<LockerState> Server = new();

    protected LockerTest()
    {
        // Ten seconds leaves room for round trips to the in-process server.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // Redirects are not followed, so tests can read the Location header a QR link answers
        // with.
        Services.AddSingleton(Server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }));
        Services.RemoveAll<IAuthorizationService>();
        PrivoTra.Client.Program.AddServices(Services);
    }

    protected LockerState Locker => Server.Services.GetRequiredService<LockerState>();

    protected TLockerCliente Cliente => Services.GetRequiredService<TLockerCliente>();

    /// <summary>
    /// This is the same client the pages use, and the factory client keeps cookies, so a SignIn
    /// here also signs in the pages.
    /// </summary>
    protected Task<HttpResponseMessage> Get(string url) => Services.GetRequiredService<HttpClient>().GetAsync(url);

    protected Task SignIn(string user) => Get("/signin?user=" + System.Uri.EscapeDataString(user));

    protected string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    // A navigation renders nothing, so the address is polled.
    protected void WaitForUri(string end) => Assert.True(SpinWait.SpinUntil(() => Uri.EndsWith(end), DefaultWaitTimeout), Uri);

    // Found and clicked in one step on the renderer, so that a late render cannot drop the handler between the two.
    protected static void Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.InvokeAsync(() => cut.FindAll("button").First(x => x.TextContent == text).Click()).GetAwaiter().GetResult();

    protected static string[] Texts<T>(IRenderedComponent<T> cut, string selector) where T : IComponent
        => cut.FindAll(selector).Select(x => x.TextContent.Trim()).ToArray();

    protected override void Dispose(bool disposing)
    {
        // Tests may dispose the server early to make the pages' next call fail.
        Server.Dispose();
        base.Dispose(disposing);
    }
}
