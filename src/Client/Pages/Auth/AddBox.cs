/*
 * Page at /Addbox where the signed-in user picks a free box and requests it. On start it loads
 * every box state through the injected client, keeps the unassigned ones and preselects the first.
 * The select is two-way bound to box. The button reads the current user name from the
 * authentication provider and asks the client to assign that box. It then goes to /User on success
 * or shows an error banner otherwise.
 */
using PrivoTra.Client.Authentication;
using PrivoTra.Client.Cliente;
using PrivoTra.Shared.Description;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading.Tasks;

namespace PrivoTra.Client.Pages.Auth
{
    [Route("/Addbox")]
    public class AddBox : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Solicitar Box</h3>\r\n");
            if (!string.IsNullOrEmpty(ErrorMsn))
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "alert alert-danger");
                builder.OpenElement(3, "strong");
                builder.AddContent(4, ErrorMsn);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(5, "form");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-group");
            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "form-control form-control-user");
            // Together with the next two calls this forms the bind pair: the select shows box,
            // each change parses the chosen option back into box as an int, and
            // SetUpdatesAttributeName keeps value in step with the browser.
            builder.AddAttribute(10, "value", BindConverter.FormatValue(box));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => box = value, box));
            builder.SetUpdatesAttributeName("value");
            if (Boxes != null)
            {
                foreach (var estado in Boxes)
                {
                    builder.OpenElement(12, "option");
                    builder.AddAttribute(13, "value", estado.Box);
                    // Option values are zero-based box indices while the label adds one, so box 0
                    // shows as BOX 1.
                    builder.AddContent(14, $"BOX {estado.Box + 1}");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn btn-primary btn-user btn-block");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Asignar()));
            builder.AddContent(19, "Solicitar");
            builder.CloseElement();
            builder.CloseElement();
        }

        int box { get; set; }
        string ErrorMsn { get; set; }
        BoxState[] Boxes { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Boxes = (await Cliente.GetBoxesFixedState()).Where(x => !x.IsAssigned).ToArray();
            // An empty list of free boxes leaves the select without options and box at 0.
            box = Boxes.FirstOrDefault()?.Box ?? 0;
        }

        async Task Asignar()
        {
            var user = (await Auth.GetAuthenticationStateAsync()).User.Identity.Name;
            if (await Cliente.SetUserToBox(user, box))
            {
                NavigationManager.NavigateTo("/User", false);
                return;
            }
            // The button's callback was created with this component as receiver, so the component
            // re-renders after Asignar completes and the banner appears.
            ErrorMsn = "El Box no pudo ser asignado al usuario.";
        }

        [Inject] private TLockerCliente Cliente { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private MOFAuthenticationStateProvider Auth { get; set; }
    }
}
