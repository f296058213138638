/*
 * Lets a user confirm an email address by typing a numeric code, or ask for the code to be sent
 * again. The code field is bound to nro. The Verificar button runs Confirmar, which passes the
 * code to ClienteAuth.Verificar and goes to /User on success, and the other button runs Reenviar,
 * which calls SendConfirmation. Both handlers clear old messages, raise IsBussy so that both
 * buttons stay disabled during the call, and put the outcome into Msn or ErrorMsn, which the
 * render shows as info and error alerts.
 */
using CurrieTechnologies.Razor.SweetAlert2;
using PrivoTra.Client.Authentication;
using PrivoTra.Client.Cliente;
using PrivoTra.Shared.Locker;
using Microsoft.AspNetCore.Components;
using Radzen;
using System;
using System.Net.Http;

namespace PrivoTra.Client.Pages.Auth
{
    [Route("/Verificar")]
    public class VerificarEmail : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Verificar Email</h3>");
            // An empty string hides the alert, so clearing ErrorMsn or Msn removes it on the next
            // render.
            if (!string.IsNullOrEmpty(ErrorMsn))
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "alert alert-danger");
                __builder.OpenElement(3, "strong");
                __builder.AddContent(4, ErrorMsn);
                __builder.CloseElement();
                __builder.AddMarkupContent(5, "\r\n    ");
                __builder.AddMarkupContent(6, "<a class=\"dismiss\">🗙</a>");
                __builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(Msn))
            {
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "alert alert-info");
                __builder.OpenElement(9, "strong");
                __builder.AddContent(10, Msn);
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n    ");
                __builder.AddMarkupContent(12, "<a class=\"dismiss\">🗙</a>");
                __builder.CloseElement();
            }
            __builder.OpenElement(13, "form");
            __builder.AddAttribute(14, "class", "user");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "form-group");
            __builder.AddMarkupContent(17, "<label>Nro de verificación</label>\r\n        ");
            __builder.OpenElement(18, "input");
            __builder.AddAttribute(19, "type", "number");
            __builder.AddAttribute(20, "class", "form-control form-control-user");
            // The number is formatted and parsed with the invariant culture, so the value does not
            // depend on the current culture's number settings.
            __builder.AddAttribute(21, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(nro, System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(22, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => nro = __value, nro, System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n    ");
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "disabled", IsBussy);
            __builder.AddAttribute(27, "class", "btn btn-primary btn-user btn-block");
            __builder.AddAttribute(28, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Confirmar()));
            __builder.AddContent(29, "Verificar");
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n    ");
            __builder.OpenElement(31, "button");
            __builder.AddAttribute(32, "type", "button");
            __builder.AddAttribute(33, "disabled", IsBussy);
            __builder.AddAttribute(34, "class", "btn btn-warning btn-user btn-block");
            __builder.AddAttribute(35, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Reenviar()));
            __builder.AddContent(36, "Solicitar reenvio de email");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Both messages start empty so that no alert shows on first load.
        /// </summary>
        string ErrorMsn = "";
        string Msn = "";
        int nro = 0;
        bool IsBussy = false;
        /// <summary>
        /// A true result navigates away and returns early. The finally block still lowers IsBussy,
        /// but StateHasChanged is skipped because the page is being left. A false result or an
        /// exception shows an error and re-renders.
        /// </summary>
        private async void Confirmar()
        {
            IsBussy = true;
            try
            {
                Console.WriteLine($"VERIFICAR");
                ErrorMsn = "";
                // The code is sent as the decimal text of nro, so leading zeros are not kept:
                // typing 0123 sends 123.
                if (await ClienteAuth.Verificar(nro.ToString()))
                {
                    NavigationManager.NavigateTo("/User", false);
                    return;
                }
                Console.WriteLine($"ff");
                ErrorMsn = "No se pudo verificar el Email. Datos incorrectos";

            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally
            {
                IsBussy = false;
            }

            StateHasChanged();
        }
        /// <summary>
        /// Requests a new confirmation email. The boolean result picks the info or the error
        /// message, and an exception puts its text into ErrorMsn.
        /// </summary>
        private async void Reenviar()
        {
            IsBussy = true;
            try {
                ErrorMsn = "";
                Msn = "";
                // Both messages are cleared first, so only the outcome of this request is shown.
                if (await ClienteAuth.SendConfirmation())
                {
                    Msn = "Verifique su cuente de Email enviado";
                }
                else
                {
                    ErrorMsn = "No se pudo enviar confirmación";
                }

            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally
            {
                IsBussy = false;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Provides both calls used here, Verificar and SendConfirmation, each returning whether it
        /// succeeded.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private TAuthCliente ClienteAuth { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private TLockerCliente Cliente { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private TLocker Locker { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NotificationService NotificationService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private SweetAlertService Swal { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private HttpClient Http { get; set; }
        /// <summary>
        /// Used by Confirmar to move to the /User page after a successful check.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private MOFAuthenticationStateProvider Auth { get; set; }
    }
}
