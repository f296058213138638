/*
 * Exercises the admin pages against the in-process locker server from LockerTest: the user list
 * with search, deleting a user behind a confirm dialog, and the per-user page for assigning,
 * removing and locking boxes. Users are created by signing in through /signin. The last sign-in is
 * as Admin, so the cookie identity gets the Admin role. Several tests end by disposing the server
 * to see how a failed call surfaces.
 */
using Bunit;
using PrivoTra.Client.Pages.Administracion;
using PrivoTra.Client.Pages.Auth;

namespace PrivoTra.Tests;

public class AdminTests : LockerTest
{
    /// <summary>
    /// Creates each listed user, signs in as Admin and renders Usuario for the encoded id. Waiting
    /// for 16 options, the server's default box count, ensures the box list has loaded before the
    /// test acts.
    /// </summary>
    private async Task<IRenderedComponent<Usuario>> UsuarioOf(string id, params string[] users)
    {
        foreach (var user in users) await SignIn(user);
        await SignIn("Admin");
        var cut = Render<Usuario>(p => p.Add(x => x.id, id));
        cut.WaitForAssertion(() => Assert.Equal(16, cut.FindAll("option").Count));
        return cut;
    }

    [Fact]
    public async Task UsersAdmin_ListsUsers_SearchAndInfoOpenUser()
    {
        await SignIn("ana@example.com");
        await SignIn("carl.x@example.com");
        // The lock endpoint toggles IsLocked, so the second user ends up locked and still
        // unverified, which the False and True cells below check.
        await Cliente.SetLockUser("carl.x@example.com");
        await SignIn("Admin");

        var cut = Render<UserAdmin>();
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
        Assert.Equal(new[] { "carl.x@example.com", "False", "True" }, Texts(cut, "tbody tr:nth-child(2) td")[..3]);

        // An upper-case term still finds the user, because the server's search ignores case.
        cut.Find("input").Change("CARL");
        Click(cut, " Buscar");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "carl.x@example.com" }, Texts(cut, "li")));
        await cut.InvokeAsync(() => cut.Find("li a").Click());
        // The address carries the id encoding the pages use: each dot written as %_ and the @
        // percent-escaped.
        Assert.EndsWith("/Usuario/carl%_x%40example%_com", Uri);

        cut.Find("button[title='Ver info']").Click();
        Assert.EndsWith("/Usuario/ana%40example%_com", Uri);

        // A failed search reaches the renderer, which reports it, instead of being lost.
        Server.Dispose();
        // Click blocks on the renderer's task, so the exception comes out of Click itself.
        Assert.Throws<ObjectDisposedException>(() => Click(cut, " Buscar"));
    }

    [Fact]
    public async Task DeleteUser_CancelKeepsUser_ConfirmRemovesUserAndFreesBoxes()
    {
        await SignIn("ana@example.com");
        await SignIn("bob@example.com");
        await Cliente.SetUserToBox("bob@example.com", 3);
        // bUnit answers the JS confirm call. SetResult later switches the answer, to act as Cancel
        // and then Accept.
        var confirm = JSInterop.Setup<bool>("confirm", _ => true);
        var cut = Render<UserAdmin>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));

        confirm.SetResult(false);
        await cut.FindAll("button[title=Eliminar]")[1].ClickAsync(new());
        Assert.Equal(2, cut.FindAll("tbody tr").Count);
        Assert.Contains("bob@example.com", Locker.Users.Keys);

        confirm.SetResult(true);
        cut.FindAll("button[title=Eliminar]")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "ana@example.com" }, Texts(cut, "tbody tr td:first-child")));
        Assert.DoesNotContain("bob@example.com", Locker.Users.Keys);
        // Deleting the user also frees its box 3 on the server, which resets the state to Libre.
        Assert.Equal("Libre", Locker.Maps[3].State);
    }

    [Fact]
    public async Task Usuario_ShowsDecodedEmailStateAndBoxes()
    {
        await SignIn("carl.x@example.com");
        await Cliente.SetUserToBox("carl.x@example.com", 4);

        // The id uses %_ for each dot. The page is expected to show the decoded address, the user
        // as not enabled since no code was verified, and box 4 listed as 5.
        var cut = await UsuarioOf("carl%_x@example%_com");

        Assert.Contains("El usuario carl.x@example.com esta no habilitado para la utilización del locker.", cut.Markup);
        Assert.Equal(new[] { "5" }, Texts(cut, "li"));
        Assert.Equal("1 Libre", Texts(cut, "option")[0]);
        Assert.Equal("5 Ocupado", Texts(cut, "option")[4]);
    }

    [Fact]
    public async Task Usuario_AssignAndRemove_UpdateLists_BoxOfAnotherOrLackedShowsError()
    {
        await SignIn("bob@example.com");
        await Cliente.SetUserToBox("bob@example.com", 1);
        var cut = await UsuarioOf("ana@example%_com", "ana@example.com");

        cut.Find("select").Change("2");
        Click(cut, "Asignar");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "3" }, Texts(cut, "li")));
        Assert.Equal("3 Ocupado", Texts(cut, "option")[2]);

        // Box 1 belongs to the other user. The server refuses to assign it, since it is held, and
        // to remove it, since this user lacks it, so it stays with its holder.
        cut.Find("select").Change("1");
        Click(cut, "Asignar");
        cut.WaitForAssertion(() => Assert.Contains("El Box no pudo ser asignado al usuario.", cut.Markup));
        Click(cut, "Remover");
        cut.WaitForAssertion(() => Assert.Contains("El Box no pudo ser removido para el usuario.", cut.Markup));
        Assert.Equal(new[] { 1 }, Locker.Users["bob@example.com"].Boxses);

        cut.Find("select").Change("2");
        Click(cut, "Remover");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("li")));
        Assert.Equal("3 Libre", Texts(cut, "option")[2]);

        // A failed call shows its error on the page, and the page stays usable.
        Server.Dispose();
        Click(cut, "Asignar");
        cut.WaitForAssertion(() => Assert.Contains("Cannot access a disposed object", cut.Find("div.alert-danger").TextContent));
        Assert.False(cut.FindAll("button").First(x => x.TextContent == "Asignar").HasAttribute("disabled"));
    }

    [Fact]
    public async Task LockUser_Toggles_LockedUserSeesNoticeWithTokenButtonsDisabled()
    {
        var cut = await UsuarioOf("ana@example%_com", "ana@example.com");
        await Cliente.SetUserToBox("ana@example.com", 0);

        cut.Find("button.btn-flotante").Click();
        cut.WaitForAssertion(() => cut.Find("div[role=alert] > span.oi-lock-locked"));
        Assert.True(Locker.Users["ana@example.com"].IsLocked);

        // Signing in again switches the shared cookie, so UserInfo then loads as this user.
        await SignIn("ana@example.com");
        var info = Render<UserInfo>();
        info.WaitForAssertion(() => Assert.Contains("Usted se encuentra bloqueado por el administrador", info.Markup));
        Assert.All(info.FindAll("center button"), x => Assert.True(x.HasAttribute("disabled")));

        cut.Find("button.btn-flotante").Click();
        cut.WaitForAssertion(() => cut.Find("div[role=alert] > span.oi-lock-unlocked"));
        Assert.False(Locker.Users["ana@example.com"].IsLocked);
    }
}
