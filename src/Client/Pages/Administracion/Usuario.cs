/*
 * Shows one user's locker profile and lets an administrator assign or remove boxes and toggle the
 * user's lock. The route id carries the user name with dots written as "%_". That is decoded into
 * realid once at initialization, and realid is used for every API call. ActualizarInfo loads the
 * profile and the box states. Each button handler sets IsBusy to disable the buttons, calls
 * TLockerCliente, reloads data on success and stores any failure in ErrorMsn. Box numbers are
 * zero-based in data and requests, and shown one higher on screen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PrivoTra.Client.Cliente;
using Radzen;
using PrivoTra.Shared.Description;
using CurrieTechnologies.Razor.SweetAlert2;
using PrivoTra.Client.Authentication;
using System.Net.Http.Json;
using PrivoTra.Shared.Locker;

namespace PrivoTra.Client.Pages.Administracion
{
    [Route("/Usuario/{id}")]
    public class Usuario : ComponentBase
    {
        /// <summary>
        /// Builds the markup by hand. Sequence numbers are fixed per source position so the diff
        /// can match elements across renders, which is why loop bodies reuse the same numbers each
        /// iteration. The profile block and the option list appear only once their data has loaded.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Usuario</h3>\r\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, realid);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(ErrorMsn))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "alert alert-danger");
                builder.OpenElement(5, "strong");
                builder.AddContent(6, ErrorMsn);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (perfil is not null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "alert alert-secondary mt-4");
                builder.AddAttribute(9, "role", "alert");

                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "oi " + (perfil.IsLocked ? "oi-lock-locked" : "oi-lock-unlocked") + " mr-2");
                builder.AddAttribute(12, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n        ");

                builder.OpenElement(14, "strong");
                builder.AddContent(15, "El usuario ");
                builder.AddContent(16, realid);
                builder.AddContent(17, " esta ");
                builder.AddContent(18, perfil.Enable ? "habilitado" : "no habilitado");
                builder.AddMarkupContent(19, " para la utilización del locker.");
                builder.CloseElement();

                builder.AddMarkupContent(20, "\r\n        <br>\r\n        ");
                builder.AddMarkupContent(21, "<span>\r\n            Las cajas que tiene asignada son las siguientes:\r\n        </span>\r\n        <br>\r\n        ");

                builder.OpenElement(22, "ul");
                foreach (var numero in perfil.Boxses)
                {
                    builder.OpenElement(23, "li");
                    // Stored box indexes are zero-based, so index 0 is listed as 1.
                    builder.AddContent(24, numero + 1);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(25, "\r\n    <br>\r\n    <br>\r\n    <br>\r\n    ");

                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "btn-flotante");
                // Disabled while a request is in flight, so a second click cannot start an
                // overlapping call.
                builder.AddAttribute(29, "disabled", IsBusy);
                builder.AddAttribute(30, "title", "Bloquear/Desbloquear usuario");
                builder.AddAttribute(31, "style", "color:white;");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarBloqueo()));
                builder.OpenElement(33, "span");
                // This icon is the inverse of the header icon: a locked user sees the unlocked
                // symbol, which is the state a click would request.
                builder.AddAttribute(34, "class", "oi " + (perfil.IsLocked ? "oi-lock-unlocked" : "oi-lock-locked"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(35, "form");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "form-group");
            builder.AddMarkupContent(38, "<label><strong>Asignación o remoción de cajas</strong></label>\r\n        ");

            builder.OpenElement(39, "select");
            builder.AddAttribute(40, "class", "form-control form-control-user");
            builder.AddAttribute(41, "value", BindConverter.FormatValue(box));
            // Two-way binds the select to box, parsing the chosen option value back to int. box
            // starts at 0, so if the selection is never changed, index 0 is sent.
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => box = value, box));
            builder.SetUpdatesAttributeName("value");
            if (Boxes != null)
            {
                foreach (var estado in Boxes)
                {
                    builder.OpenElement(43, "option");
                    builder.AddAttribute(44, "value", estado.Box);
                    // The value keeps the zero-based index and the label adds one, so box 2 reads
                    // "3 Ocupado" or "3 Libre".
                    builder.AddContent(45, $"{estado.Box + 1} {(estado.IsAssigned ? "Ocupado" : "Libre")}");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\r\n    ");
            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "disabled", IsBusy);
            builder.AddAttribute(50, "class", "btn btn-primary btn-user btn-block");
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AsignarBox()));
            builder.AddContent(52, "Asignar");
            builder.CloseElement();

            builder.AddMarkupContent(53, "\r\n    ");
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "type", "button");
            builder.AddAttribute(56, "disabled", IsBusy);
            builder.AddAttribute(57, "class", "btn btn-warning btn-user btn-block");
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoverBox()));
            builder.AddContent(59, "Remover");
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public string id { get; set; }

        string realid { get; set; }
        int box { get; set; }

        bool IsBusy { get; set; }
        /// <summary>
        /// When non-empty, ErrorMsn is rendered as a red alert. Each handler clears it before its
        /// request.
        /// </summary>
        string ErrorMsn { get; set; }
        string Msn { get; set; }

        /// <summary>
        /// Stays null until ActualizarInfo finishes, which keeps the profile block and the lock
        /// button hidden.
        /// </summary>
        LockerUserPerfil perfil { get; set; }
        BoxState[] Boxes { get; set; }

        /// <summary>
        /// Fetches sequentially. GetFromJsonAsync throws on a non-success status. The button
        /// handlers catch that, but when called from OnInitializedAsync the exception propagates.
        /// </summary>
        private async Task ActualizarInfo()
        {
            Console.WriteLine("Datos actualizando..");
            perfil = await Cliente.GetBoxFromUser(realid);
            Boxes = await Cliente.GetBoxesFixedState();
            Console.WriteLine("Datos actualizados");
        }

        protected override async Task OnInitializedAsync()
        {
            // Undoes the '.' to '%_' substitution made by UserAdmin.GetUser. For example, route id
            // "ana%_perez" gives realid "ana.perez".
            realid = id.Replace("%_", ".");
            await ActualizarInfo();
        }

        /// <summary>
        /// Declared async void so it binds as a plain Action. Blazor renders once when the method
        /// returns at its first await, showing the disabled buttons, but it cannot tell when the
        /// work ends, hence StateHasChanged in finally. The catch keeps exceptions from escaping
        /// the void method.
        /// </summary>
        async void AsignarBox()
        {
            IsBusy = true;
            try
            {
                Msn = "";
                ErrorMsn = "";
                if (await Cliente.SetUserToBox(realid, box))
                {
                    // Msn holds the raw zero-based index, not the number shown in the list.
                    Msn = $"El Box {box} fue asignado al usuario.";
                    await ActualizarInfo();
                }
                else
                {
                    ErrorMsn = $"El Box no pudo ser asignado al usuario.";
                }
            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally
            {
                IsBusy = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Same flow as AsignarBox, but against the DELETE route. Msn is not cleared here, only
        /// overwritten on success.
        /// </summary>
        async void RemoverBox()
        {
            IsBusy = true;
            try
            {
                ErrorMsn = "";
                if (await Cliente.SetUserRemoveBox(realid, box))
                {
                    Msn = $"El Box {box} fue removido al usuario.";
                    await ActualizarInfo();
                }
                else
                {
                    ErrorMsn = $"El Box no pudo ser removido para el usuario.";
                }
            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally
            {
                IsBusy = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Posts to the lock route, then reloads only the profile on success, so the box list keeps
        /// the states fetched earlier.
        /// </summary>
        async void CambiarBloqueo()
        {
            IsBusy = true;
            try
            {
                ErrorMsn = "";
                if (await Cliente.SetLockUser(realid))
                {
                    perfil = await Cliente.GetBoxFromUser(realid);
                }
                else
                {
                    ErrorMsn = $"No se pudo cambiar el estado de bloqueo del usuario.";
                }
            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally
            {
                IsBusy = false;
                StateHasChanged();
            }
        }

        [Inject] private TAuthCliente ClienteAuth { get; set; }
        [Inject] private TLockerCliente Cliente { get; set; }
        [Inject] private TLocker Locker { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private SweetAlertService Swal { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private MOFAuthenticationStateProvider Auth { get; set; }
    }
}
