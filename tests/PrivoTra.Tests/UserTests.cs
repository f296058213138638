/*
 * Exercises the user-side pages against the in-process locker server: the box overview, delivery
 * and pick-up tokens through the box state cycle, requesting a free box, and email verification
 * and resending. A last test covers the change notice on two TLocker classes. Users are created by
 * signing in and boxes are seeded through TLockerCliente. After acting on the rendered page, each
 * test reads the server's LockerState to confirm the effect.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using PrivoTra.Client.Cliente;
using PrivoTra.Client.Pages.Auth;
using PrivoTra.Shared.Locker;

namespace PrivoTra.Tests;

public class UserTests : LockerTest
{
    /// <summary>
    /// Signs in the first user, gives it the box and renders UserInfo. It waits for the freshly
    /// assigned state, which asks for a delivery token next.
    /// </summary>
    private async Task<IRenderedComponent<UserInfo>> AnaWithBox(int box)
    {
        await SignIn("ana@example.com");
        await Cliente.SetUserToBox("ana@example.com", box);
        var cut = Render<UserInfo>();
        cut.WaitForAssertion(() => Assert.Contains("Esperando generar token de entrega.", cut.Markup));
        return cut;
    }

    [Fact]
    public async Task MyBoxes_NewUser_ShowsUnverifiedWarningAndNoBox()
    {
        await SignIn("ana@example.com");

        var cut = Render<UserInfo>();

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Mis Boxes", cut.Markup);
            Assert.Contains("Usted no ha verificado su email", cut.Markup);
            Assert.Contains("Usted no dispone de ningun Box", cut.Markup);
            cut.Find("a.btn-flotante");
        });

        // Setting Boxses to null on the server checks that the page treats a missing list like an
        // empty one.
        Locker.Users["ana@example.com"].Boxses = null;
        var noList = Render<UserInfo>();
        noList.WaitForAssertion(() => Assert.Contains("Usted no dispone de ningun Box", noList.Markup));
    }

    [Fact]
    public void MyBoxes_SignedOut_ShowsSpinnerWithoutError()
    {
        // With no cookie the server answers api/auth/user with an empty dictionary, so the page
        // renders as signed out.
        var cut = Render<UserInfo>();

        // OnInitialized renders twice more only when every call it makes has answered without an error.
        cut.WaitForState(() => cut.RenderCount == 3);
        Assert.Contains("spinner-grow", cut.Markup);
        Assert.DoesNotContain("Mis Boxes", cut.Markup);
    }

    [Fact]
    public async Task ChangeSelectedBox_LoadsThatBoxState()
    {
        var cut = await AnaWithBox(0);
        // Box 2 is added and set to Entregado directly on the server. Choosing it in the selector
        // must load that state, which asks for a pick-up token.
        await Cliente.SetUserToBox("ana@example.com", 2);
        await Cliente.SetBoxConfig(new TLockerMap { Box = 2, State = "Entregado" });
        cut.Find("select").Change("2");

        cut.WaitForAssertion(() => Assert.Contains("Esperando generar token de retiro.", cut.Markup));
        Assert.Equal(new[] { "BOX 1", "BOX 3" }, Texts(cut, "option"));
    }

    [Fact]
    public async Task DeliveryToken_ShownWithLinks_SecondPressRefused()
    {
        var cut = await AnaWithBox(3);

        // The press stores one token for box 3 on the server and moves the box to Esperando abrir.
        // Both links on the page must point at that token's /QR/index address.
        Click(cut, "Generar Token de Entrega");

        cut.WaitForAssertion(() => Assert.Contains("Token de entrega", cut.Markup));
        var token = Assert.Single(Locker.Tokens);
        Assert.Equal(3, token.Box);
        Assert.Equal("Esperando abrir", Locker.Maps[3].State);
        Assert.Equal(token.Token, cut.Find("input[readonly]").GetAttribute("value"));
        Assert.EndsWith("/QR/index/" + token.Token, cut.Find("a.btn-success").GetAttribute("href"));
        Assert.EndsWith("/QR/index/" + token.Token, cut.Find("a.btn-info").GetAttribute("href"));

        // A second press is refused while the box waits to be opened, and the same token object
        // stays in place.
        Click(cut, "Generar Token de Entrega");
        cut.WaitForAssertion(() => Assert.Contains("Ya se generó un token de entrega", cut.Markup));
        Assert.Same(token, Assert.Single(Locker.Tokens));
    }

    [Fact]
    public async Task PickUpToken_OnlyAfterDeliveryTokenUsed_SecondPressRefused()
    {
        var cut = await AnaWithBox(3);
        Click(cut, "Generar Token de Retiro");
        cut.WaitForAssertion(() => Assert.Contains("No se ha realizado ninguna entrega", cut.Markup));
        Click(cut, "Generar Token de Entrega");
        cut.WaitForAssertion(() => Assert.Contains("Token de entrega", cut.Markup));

        // Using the delivery link turns Esperando abrir into Entregado and redirects to the
        // greeting for the one-based box 4.
        var used = await Get("/QR/index/" + Locker.Tokens.Single().Token);
        Assert.Equal("/saludo/4", used.Headers.Location?.OriginalString);
        Assert.Equal("Entregado", Locker.Maps[3].State);

        Click(cut, "Generar Token de Retiro");
        cut.WaitForAssertion(() => Assert.Contains("Token de retiro", cut.Markup));
        Assert.Equal("Esperando retiro", Locker.Maps[3].State);
        var pickUp = Locker.Tokens.Single().Token;
        Assert.Equal(pickUp, cut.Find("input[readonly]").GetAttribute("value"));

        Click(cut, "Generar Token de Retiro");
        cut.WaitForAssertion(() => Assert.Contains("Ya se ha generado un token de retiro", cut.Markup));

        // The pick-up link returns the box to Asignado and deletes the token, so a second visit
        // gets 404.
        Assert.Equal("/saludo/4", (await Get("/QR/index/" + pickUp)).Headers.Location?.OriginalString);
        Assert.Equal("Asignado", Locker.Maps[3].State);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Get("/QR/index/" + pickUp)).StatusCode);
    }

    [Fact]
    public async Task RequestBox_ListsFreeBoxes_AssignsChosenOne_TakenBoxShowsError()
    {
        await SignIn("bob@example.com");
        await Cliente.SetUserToBox("bob@example.com", 0);
        await SignIn("ana@example.com");

        var cut = Render<AddBox>();
        cut.WaitForAssertion(() => Assert.Equal(15, cut.FindAll("option").Count));
        Assert.DoesNotContain("BOX 1", Texts(cut, "option"));
        // The other user already holds box 0, so the preselected free box is 1. Taking box 1
        // behind the page's back makes the first request fail.
        await Cliente.SetUserToBox("bob@example.com", 1);
        cut.Find("button").Click();
        cut.WaitForAssertion(() => Assert.Contains("El Box no pudo ser asignado al usuario.", cut.Markup));

        // Choosing box 5 instead succeeds, and the page navigates to /User.
        await cut.InvokeAsync(() => cut.Find("select").Change("5"));
        cut.Find("button").Click();

        WaitForUri("/User");
        Assert.Equal(new[] { 5 }, Locker.Users["ana@example.com"].Boxses);
    }

    [Fact]
    public async Task VerifyEmail_WrongCodeRefused_MailedCodeEnablesUser()
    {
        await SignIn("ana@example.com");
        var cut = Render<VerificarEmail>();

        // Any code other than the one the server generated at sign-in is refused.
        cut.Find("input").Change("111111");
        Click(cut, "Verificar");
        cut.WaitForAssertion(() => Assert.Contains("No se pudo verificar el Email. Datos incorrectos", cut.Markup));

        cut.Find("input").Change(Locker.Codes["ana@example.com"]);
        Click(cut, "Verificar");
        WaitForUri("/User");
        Assert.True(Locker.Users["ana@example.com"].Enable);

        Server.Dispose();
        Click(cut, "Verificar");
        cut.WaitForAssertion(() => Assert.Contains("Cannot access a disposed object", cut.Find("div.alert-danger").TextContent));
    }

    [Fact]
    public async Task ResendEmail_MailsNewCode_SignedOutRefused()
    {
        // Rendered before any sign-in, so the confirmation request carries no user cookie and the
        // server answers 400.
        var cut = Render<VerificarEmail>();
        Click(cut, "Solicitar reenvio de email");
        cut.WaitForAssertion(() => Assert.Contains("No se pudo enviar confirmación", cut.Markup));

        await SignIn("ana@example.com");
        var first = Locker.Codes["ana@example.com"];
        Click(cut, "Solicitar reenvio de email");

        cut.WaitForAssertion(() => Assert.Contains("Verifique su cuente de Email enviado", cut.Markup));
        Assert.NotEqual(first, Locker.Codes["ana@example.com"]);

        Server.Dispose();
        Click(cut, "Solicitar reenvio de email");
        cut.WaitForAssertion(() => Assert.Contains("Cannot access a disposed object", cut.Find("div.alert-danger").TextContent));
    }

    [Fact]
    public void LockerNotice_IsChange_CallsSubscribers_InBothParts()
    {
        // The client's TLocker comes from the container and the kiosk's is built directly. Each
        // IsChange must raise OnChange with its own instance as sender, in call order.
        var client = Services.GetRequiredService<TLocker>();
        var kiosk = new PrivoTra.Kiosk.Cliente.TLocker();
        var calls = new List<object>();
        client.OnChange += (sender, e) => calls.Add(sender);
        kiosk.OnChange += (sender, e) => calls.Add(sender);

        client.IsChange();
        kiosk.IsChange();

        Assert.Equal(new object[] { client, kiosk }, calls);
    }
}
