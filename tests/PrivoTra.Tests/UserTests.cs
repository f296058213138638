using Bunit;
using PrivoTra.Client.Pages.Auth;

namespace PrivoTra.Tests;

public class UserTests : LockerTest
{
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
    }
}
