/*
 * Renders the kiosk greeting for box 4 and checks that it shows the box number. It must not
 * navigate within 14 seconds, and within five more it must make exactly one navigation, to the
 * root address.
 */
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using PrivoTra.Kiosk.Pages;

namespace PrivoTra.Tests;

public class SaludoTests : BunitContext
{
    [Fact]
    public void Greeting_ShowsBox_ThenReturnsHomeAfter15Seconds()
    {
        var nav = Services.GetRequiredService<BunitNavigationManager>();

        var cut = Render<Saludo>(p => p.Add(x => x.Box, "4"));

        Assert.Contains("BOX: 4", cut.Markup);
        // The return timer must outlive a collection.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Thread.Sleep(14000);
        Assert.Empty(nav.History);
        Assert.True(SpinWait.SpinUntil(() => nav.History.Count > 0, TimeSpan.FromSeconds(5)));
        Assert.Equal("/", Assert.Single(nav.History).Uri);
    }
}
