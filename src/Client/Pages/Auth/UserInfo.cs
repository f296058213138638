/*
 * Renders the signed-in user's lockers page. It shows a spinner until the user name is known, then
 * a verification warning, a selector of the user's boxes, the delivery or pickup token of the
 * selected box, and buttons that move a box on to its next state. OnInitialized loads the user,
 * the profile and the tokens, picks the first box, and starts GetConfig, which reloads the chosen
 * box's configuration and the profile on each selection. The two token methods read the box state,
 * write the next state, request a token and refetch the token list. BuildRenderTree decides what
 * to show from the shared fields Perfil, Config, tokens, box, IsBussy and ErrorMsn.
 */
using PrivoTra.Shared.Locker;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;

namespace PrivoTra.Client.Pages.Auth
{
    /// <summary>
    /// The page is served both at the site root and at /User, and VerificarEmail navigates to /User
    /// after a successful check.
    /// </summary>
    [Route("/")]
    [Route("/User")]
    public class UserInfo : ComponentBase
    {
        /// <summary>
        /// Builds the page from the current field values on every render, so a field change appears
        /// only after StateHasChanged or an event. Because of the nested checks, ErrorMsn and the
        /// lock notice are visible only when the profile has at least one box.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // username starts empty and is filled by OnInitialized, so the spinner in the else
            // branch shows until the authentication state arrives, and it keeps showing if
            // Identity.Name is null or empty.
            if (!string.IsNullOrEmpty(username))
            {
                __builder.AddMarkupContent(0, "<h3>Mis Boxes</h3>");
                // While the profile is still null, only the role-based floating link below is
                // rendered.
                if (Perfil != null)
                {
                    // When Enable is false the email is not yet verified, and the warning links to
                    // the VerificarEmail page at /Verificar.
                    if (!Perfil.Enable)
                    {
                        __builder.AddMarkupContent(1, "<div class=\"alert alert-danger\"><strong>Usted no ha verificado su email <a href=\"/Verificar\">Verificar</a></strong></div>");
                    }
                    // A null or empty box list falls to the else branch, which invites the user to
                    // request a box through the Addbox page.
                    if (Perfil.Boxses != null && Perfil.Boxses.Length != 0)
                    {
                        __builder.OpenElement(2, "div");
                        __builder.AddAttribute(3, "class", "alert alert-secondary mt-4");
                        __builder.AddAttribute(4, "role", "alert");
                        __builder.OpenElement(5, "span");
                        // The icon reflects Perfil.IsLocked, showing a closed lock for a locked
                        // profile and an open one otherwise.
                        __builder.AddAttribute(6, "class", "oi  " + ((!Perfil.IsLocked) ? "oi-lock-unlocked" : "oi-lock-locked") + " mr-2");
                        __builder.AddAttribute(7, "aria-hidden", "true");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(8, "\r\n                ");
                        __builder.AddMarkupContent(9, "<strong>Usted posee los siguientes Boxes</strong>\r\n                <br>\r\n\r\n                <br>\r\n                <br>\r\n                ");
                        __builder.OpenElement(10, "form");
                        __builder.OpenElement(11, "div");
                        __builder.AddAttribute(12, "class", "form-group");
                        __builder.OpenElement(13, "select");
                        // The select starts on boxselected, which OnInitialized sets from the
                        // first box. Choosing an option hands the option's value, as a string, to
                        // GetConfig.
                        __builder.AddAttribute(14, "value", boxselected);
                        __builder.AddAttribute(15, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, async (args) => await GetConfig(args.Value)));
                        __builder.AddAttribute(16, "class", "form-control form-control-user");
                        if (Perfil != null)
                        {
                            for (int i = 0; i < Perfil.Boxses.Length; i++)
                            {
                                __builder.OpenElement(17, "option");
                                __builder.AddAttribute(18, "value", Perfil.Boxses[i]);
                                __builder.AddMarkupContent(19, "\r\n                                        BOX ");
                                // Box numbers are stored from zero and shown from one: a stored 0
                                // is listed as BOX 1, and a stored 3 as BOX 4.
                                __builder.AddContent(20, Perfil.Boxses[i] + 1);
                                __builder.CloseElement();
                            }
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        if (tokens != null)
                        {
                            // Takes the first token whose Box equals the selected box. If none
                            // matches, or Config has not loaded yet, no token section is rendered.
                            var token = tokens.Where(x => x.Box == box).FirstOrDefault();
                            if (token != null && Config != null)
                            {
                                // The delivery and pickup branches render the same share links and
                                // read-only field. They differ only in their label, which is
                                // chosen by the state that the token methods write.
                                if (Config.State == "Esperando abrir")
                                {
                                    __builder.AddMarkupContent(21, "<label>\r\n                                        Token de entrega\r\n                                    </label>\r\n                                    <br>\r\n                                    ");
                                    __builder.OpenElement(22, "label");
                                    __builder.OpenElement(23, "a");
                                    __builder.AddAttribute(24, "class", "btn btn-success");
                                    // Share link to a messaging app, with the token appended to
                                    // the end of the message text.
                                    __builder.AddAttribute(25, "href", "whatsapp://send?text=LOCKER llave para apertura www.locker.example/QR/index/" + token.Token);
                                    __builder.AddMarkupContent(26, "<span class=\"oi oi-fork\"></span>");
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(27, "\r\n                                        ");
                                    __builder.OpenElement(28, "a");
                                    __builder.AddAttribute(29, "class", "btn btn-info");
                                    // Mail link carrying the same token at the end of its body
                                    // text.
                                    __builder.AddAttribute(30, "href", "mailto:contacto@locker.example?subject=LLave para mi Box &body=LOCKER llave para apertura www.locker.example/QR/index/" + token.Token);
                                    __builder.AddMarkupContent(31, "<span class=\"oi oi-envelope-closed\"></span>");
                                    __builder.CloseElement();
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(32, "\r\n                                    ");
                                    __builder.OpenElement(33, "input");
                                    __builder.AddAttribute(34, "type", "text");
                                    __builder.AddAttribute(35, "readonly");
                                    __builder.AddAttribute(36, "class", "form-control form-control-user");
                                    // Read-only text field that shows the token. Its binder would
                                    // write an edited value back into the matching object inside
                                    // tokens.
                                    __builder.AddAttribute(37, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(token.Token));
                                    __builder.AddAttribute(38, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => token.Token = __value, token.Token));
                                    __builder.SetUpdatesAttributeName("value");
                                    __builder.CloseElement();
                                }
                                else if (Config.State == "Esperando retiro")
                                {
                                    __builder.AddMarkupContent(39, "<label>\r\n                                        Token de retiro\r\n                                    </label>\r\n                                    <br>\r\n                                    ");
                                    __builder.OpenElement(40, "label");
                                    __builder.OpenElement(41, "a");
                                    __builder.AddAttribute(42, "class", "btn btn-success");
                                    __builder.AddAttribute(43, "href", "whatsapp://send?text=LOCKER llave para apertura www.locker.example/QR/index/" + token.Token);
                                    __builder.AddMarkupContent(44, "<span class=\"oi oi-fork\"></span>");
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(45, "\r\n                                        ");
                                    __builder.OpenElement(46, "a");
                                    __builder.AddAttribute(47, "class", "btn btn-info");
                                    __builder.AddAttribute(48, "href", "mailto:contacto@locker.example?subject=LLave para mi Box &body=LOCKER llave para apertura www.locker.example/QR/index/" + token.Token);
                                    __builder.AddMarkupContent(49, "<span class=\"oi oi-envelope-closed\"></span>");
                                    __builder.CloseElement();
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(50, "\r\n                                    ");
                                    __builder.OpenElement(51, "input");
                                    __builder.AddAttribute(52, "type", "text");
                                    __builder.AddAttribute(53, "readonly");
                                    __builder.AddAttribute(54, "class", "form-control form-control-user");
                                    __builder.AddAttribute(55, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(token.Token));
                                    __builder.AddAttribute(56, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => token.Token = __value, token.Token));
                                    __builder.SetUpdatesAttributeName("value");
                                    __builder.CloseElement();
                                }
                            }
                        }
                        // States that have no token yet show a waiting note instead: Asignado
                        // waits for a delivery token and Entregado waits for a pickup token.
                        if (Config != null)
                        {
                            if (Config.State == "Asignado")
                            {
                                __builder.AddMarkupContent(57, "<label>\r\n                                Esperando generar token de entrega.\r\n                            </label>");
                            }
                            else if (Config.State == "Entregado")
                            {
                                __builder.AddMarkupContent(58, "<label>\r\n                                Esperando generar token de retiro.\r\n                            </label>");
                            }
                        }
                        __builder.AddMarkupContent(59, "<br>\r\n                    ");
                        __builder.OpenElement(60, "center");
                        __builder.OpenElement(61, "button");
                        __builder.AddAttribute(62, "type", "button");
                        // Both token buttons are disabled while a token request is running or when
                        // the profile is locked.
                        __builder.AddAttribute(63, "disabled", IsBussy || Perfil.IsLocked);
                        __builder.AddAttribute(64, "class", "btn btn-warning btn-user col-5");
                        __builder.AddAttribute(65, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => await GenerarTokenEntrega()));
                        __builder.AddContent(66, "Generar Token de Entrega");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(67, "\r\n                        ");
                        __builder.OpenElement(68, "button");
                        __builder.AddAttribute(69, "type", "button");
                        __builder.AddAttribute(70, "disabled", IsBussy || Perfil.IsLocked);
                        __builder.AddAttribute(71, "class", "btn btn-warning btn-user col-5");
                        __builder.AddAttribute(72, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => await GenerarTokenRetiro()));
                        __builder.AddContent(73, "Generar Token de Retiro");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(74, "\r\n                <br>");
                        // The message is cleared at the start of each token method and set when a
                        // state check refuses the request or loading fails.
                        if (!string.IsNullOrEmpty(ErrorMsn))
                        {
                            __builder.OpenElement(75, "div");
                            __builder.AddAttribute(76, "class", "alert alert-danger");
                            __builder.AddAttribute(77, "style", "display: table ;margin-left: auto;margin-right: auto;margin-top:auto;margin-bottom:auto;");
                            __builder.OpenElement(78, "h3");
                            __builder.OpenElement(79, "strong");
                            __builder.AddContent(80, ErrorMsn);
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        // The lock notice matches the disabled buttons above, since both read
                        // Perfil.IsLocked.
                        if (Perfil.IsLocked)
                        {
                            __builder.AddMarkupContent(81, "<br>\r\n                    ");
                            __builder.AddMarkupContent(82, "<strong>*** Usted se encuentra bloqueado por el administrador. Por favor comuniquese con el Administrador.</strong>");
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(83, @"<div class=""alert alert-secondary mt-4"" role=""alert""><span class=""oi oi-pencil mr-2"" aria-hidden=""true""></span>
                <strong>Usted no dispone de ningun Box</strong>
                <span class=""text-nowrap"">
                    Para solicitar un Box pulse el boton <a href=""Addbox"" class=""btn btn-success""><strong> + </strong></a></span></div>");
                    }
                }
                // Only users in the User role see the floating plus link, which calls ActionAdd to
                // open the Addbox page.
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(84);
                __builder.AddAttribute(85, "Roles", "User");
                __builder.AddAttribute(86, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                    __builder2.OpenElement(87, "a");
                    __builder2.AddAttribute(88, "class", "btn-flotante");
                    __builder2.AddAttribute(89, "disabled", IsBussy || Perfil.IsLocked);
                    __builder2.AddAttribute(90, "title", "Bloquear/Desbloquear usuario");
                    __builder2.AddAttribute(91, "style", "background-color:green; color:white;");
                    __builder2.AddAttribute(92, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ActionAdd));
                    __builder2.AddMarkupContent(93, "<span class=\"oi oi-plus\"></span>");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
            }
            else
            {
                __builder.AddMarkupContent(94, "<div class=\"abs-center\"><div class=\"spinner-grow text-secondary\"></div>\r\n        <div class=\"spinner-grow text-secondary\"></div>\r\n        <div class=\"spinner-grow text-secondary\"></div></div>");
            }
        }

        string _authMessage;
        string _surnameMessage;
        IEnumerable<Claim> _claims = Enumerable.Empty<Claim>();

        /// <summary>
        /// Token list of the current user, searched by box number during rendering. It stays null
        /// for the account named Admin, which hides the token section.
        /// </summary>
        TokenAccessBox[] tokens { get; set; }

        bool IsAdmin = false;
        bool IsUser = false;
        /// <summary>
        /// Raised around token generation and read by the render to disable the buttons.
        /// </summary>
        bool IsBussy = false;
        /// <summary>
        /// Profile holding the box list, the verification flag Enable and the lock flag IsLocked.
        /// It is refetched after loading and after each selection change.
        /// </summary>
        LockerUserPerfil Perfil;
        string username = "";
        string tokenkey = "";
        /// <summary>
        /// The box that every config and token call works on. GetConfig updates it on each
        /// selection, and both token methods read it.
        /// </summary>
        int box = 0;
        /// <summary>
        /// Error text shown under the buttons; exceptions from loading land here as their message.
        /// </summary>
        string ErrorMsn;
        /// <summary>
        /// Loads everything the first render waits for, in order: the user from the authentication
        /// state, the profile and its first box, the tokens, and then that box's config. Exceptions
        /// from the awaited calls are caught and their message is stored in ErrorMsn.
        /// </summary>
        protected override async void OnInitialized()
        {
            try
            {
                ClaimsPrincipal user = (await Auth.GetAuthenticationStateAsync()).User;

                // Filling username is what replaces the spinner on the next render.
                username = user.Identity.Name;
                IsAdmin = user.IsInRole("Admin");
                IsUser = user.IsInRole("User");

                if (user.Identity.IsAuthenticated)
                {
                    _authMessage = $"{user.Identity.Name} is authenticated.";
                    _claims = user.Claims;
                    _surnameMessage =
                        $"Surname: {user.FindFirst(c => c.Type == ClaimTypes.Surname)?.Value}";
                }
                else
                {
                    _authMessage = "The user is NOT authenticated.";
                }

                Perfil = await Cliente.GetMyBox();
                // The null-conditional check makes a null box list count as empty, which leaves
                // box and boxselected at 0.
                if (Perfil.Boxses?.Length > 0)
                {
                    box = Perfil.Boxses[0];
                    boxselected = box;
                }
                // Tokens are fetched for every account except the one named Admin.
                if (user.Identity.Name != "Admin")
                {
                    tokens = await Cliente.GetMyTokenKey();
                }
                // Called without await, so the config arrives after this method has moved on, and
                // GetConfig re-renders by itself once it loads.
                GetConfig(boxselected);

                // By the time these awaits finish, the first render has already shown the spinner,
                // so a new render is requested explicitly.
                StateHasChanged();
            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            base.OnInitialized();
        }

        int boxselected = 0;
        /// <summary>
        /// Configuration of the selected box. Its State string picks which token section or waiting
        /// note is shown.
        /// </summary>
        TLockerMap Config;
        /// <summary>
        /// Called from the select's change event with the option value as a string, and from
        /// OnInitialized with an int. Convert.ToInt16 accepts both, so "3" and 3 both give box 3,
        /// while non-numeric text or a value above 32767 throws.
        /// </summary>
        public async Task GetConfig(object a) {
            Console.WriteLine($"entra y el object es {a}");
            box = Convert.ToInt16(a);

            Config = await Cliente.GetBoxConfig(box);
            // The profile is refetched as well, so the box list and the lock flag match the server
            // after each selection.
            Perfil = await Cliente.GetMyBox();
            StateHasChanged();
        }
        protected async void AbrirLocker()
        {
            IsBussy = true;
            try {
                Console.WriteLine($"BOX {box}");
                await Cliente.OpenLocker((box >> 4) & 0x0F, (box & 0x0F), username, "123456");
                Perfil = await Cliente.GetMyBox();

                if (Perfil.Boxses?.Length > 0)
                {
                    box = Perfil.Boxses[0];
                }
            }
            catch (Exception e)
            {
                ErrorMsn = e.Message;
            }
            finally {
                IsBussy = false;
            }
            StateHasChanged();
        }
        /// <summary>
        /// Moves the selected box from Entregado to Esperando retiro and creates its pickup token.
        /// The state is read from the server first, so the check uses current data rather than the
        /// cached Config. Any other state only sets a message: Esperando retiro means a pickup
        /// token already exists, and any other state means nothing was delivered.
        /// </summary>
        protected async Task GenerarTokenRetiro()
        {
            ErrorMsn = "";
            // Clears the previous message from the screen before the server calls begin.
            StateHasChanged();
            Config = await Cliente.GetBoxConfig(box);
            // A Libre box starts a reload of the profile, tokens and config through OnInitialized,
            // without awaiting it, before the checks below run.
            if (Config.State == "Libre")
            {
                OnInitialized();
            }
            if (Config.State == "Entregado")
            {
                // The new state is saved before the token is requested, so if GenerateTokenKey
                // throws, the box keeps the new state and the exception leaves the method after
                // the finally block.
                Config.State = "Esperando retiro";
                await Cliente.SetBoxConfig(Config);
                try
                {
                    tokenkey = await Cliente.GenerateTokenKey(box);
                }
                finally
                {
                    IsBussy = false;
                }
                // Refetches the token list so that the render finds the new token under the
                // selected box.
                tokens = await Cliente.GetMyTokenKey();

                StateHasChanged();
            }
            else if (Config.State == "Esperando retiro")
            {
                ErrorMsn = "Ya se ha generado un token de retiro";
                StateHasChanged();
            }
            else
            {
                ErrorMsn = "No se ha realizado ninguna entrega";

                StateHasChanged();
            }
        }
        /// <summary>
        /// Follows the pattern of GenerarTokenRetiro for delivery: only an Asignado box is moved to
        /// Esperando abrir and given a token. Every other state, Libre included, ends with the
        /// message that a delivery token was already generated.
        /// </summary>
        protected async Task GenerarTokenEntrega()
        {
            ErrorMsn = "";
            StateHasChanged();
            Config = await Cliente.GetBoxConfig(box);
            if (Config.State == "Libre")
            {
                OnInitialized();
            }
            if (Config.State == "Asignado")
            {
                Config.State = "Esperando abrir";
                await Cliente.SetBoxConfig(Config);
                // IsBussy covers only the token request, and the finally block lowers it even if
                // that request throws.
                IsBussy = true;
                try
                {
                    tokenkey = await Cliente.GenerateTokenKey(box);
                }
                finally
                {
                    IsBussy = false;
                }
                // Refetching the list makes the delivery token appear under Esperando abrir on the
                // next render.
                tokens = await Cliente.GetMyTokenKey();
                StateHasChanged();
            }
            else
            {
                ErrorMsn = "Ya se generó un token de entrega";

                StateHasChanged();
            }
        }
        /// <summary>
        /// Opens the Addbox page within the app; false asks for no forced full page load.
        /// </summary>
        void ActionAdd()
        {
            NavigationManager.NavigateTo("/Addbox", false);
        }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PrivoTra.Client.Authentication.TAuthCliente ClienteAuth { get; set; }
        /// <summary>
        /// Carries every box, config, token and profile request this page makes.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PrivoTra.Client.Cliente.TLockerCliente Cliente { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PrivoTra.Client.Cliente.TLocker Locker { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Radzen.NotificationService NotificationService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private CurrieTechnologies.Razor.SweetAlert2.SweetAlertService Swal { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private HttpClient Http { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Source of the user whose name and roles OnInitialized reads.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PrivoTra.Client.Authentication.MOFAuthenticationStateProvider Auth { get; set; }
    }
}
