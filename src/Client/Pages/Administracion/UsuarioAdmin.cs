/*
 * Lists all users in a table and offers a keyword search, navigation to a user's detail page, and
 * deletion after a confirmation dialog. The full list is loaded into users at initialization and
 * reloaded after each delete. Search results go into a separate array, rendered as clickable
 * entries above the table. Navigation writes the user name into the /Usuario route in a form that
 * the detail page reverses.
 */
using CurrieTechnologies.Razor.SweetAlert2;
using PrivoTra.Client.Authentication;
using PrivoTra.Client.Cliente;
using PrivoTra.Shared.Locker;
using Feather.Blazor.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrivoTra.Client.Pages.Administracion
{
    [Route("/UsersAdmin")]
    public class UserAdmin : ComponentBase
    {
        /// <summary>
        /// Print-only rules: hide elements marked no-print and the sidebar, keep background colors
        /// when WebKit prints, and stripe odd body rows gray while leaving the header row
        /// transparent.
        /// </summary>
        private const string PrintStyle =
            "<style>@media print {\r\n        .no-print {\r\n            display: none !important;\r\n        }\r\n\r\n" +
            "        .sidebar {\r\n            display: none !important;\r\n        }\r\n\r\n" +
            "        .style1 {\r\n            -webkit-print-color-adjust: exact;\r\n        }\r\n\r\n" +
            "        table {\r\n            -webkit-print-color-adjust: exact;\r\n        }\r\n\r\n\r\n" +
            "            table tr:nth-child(odd) {\r\n                background-color: #f2f2f2;\r\n                -webkit-print-color-adjust: exact;\r\n            }\r\n\r\n" +
            "            table thead tr:nth-child(odd) {\r\n                background-color: transparent;\r\n                -webkit-print-color-adjust: exact;\r\n            }\r\n    }\r\n</style>\r\n\r\n\r\n\r\n";

        /// <summary>
        /// Static header markup added as one block. Body rows are built per user in
        /// BuildRenderTree.
        /// </summary>
        private const string TableHeader =
            "<thead><tr><th>Usuario</th>\r\n\r\n                <th>Activo</th>\r\n\r\n                <th>Bloqueado</th>\r\n\r\n" +
            "                <th></th>\r\n\r\n                <th></th>\r\n\r\n                <th></th></tr></thead>\r\n\r\n        ";

        string keyword;
        /// <summary>
        /// Starts empty so the table loop can run before OnInitializedAsync assigns the server
        /// list.
        /// </summary>
        List<LockerUserPerfil> users = new();

        /// <summary>
        /// Holds search results. Null hides the results list, and Search resets it to null before
        /// each query.
        /// </summary>
        string[] usuarios;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PrintStyle);
            builder.AddMarkupContent(1, "<h3>Usuarios</h3>\r\n");
            builder.AddMarkupContent(2, "<p>Buscador de usuarios</p>\r\n");

            builder.OpenElement(3, "form");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-group");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "class", "form-control form-control-user");
            builder.AddAttribute(11, "value", BindConverter.FormatValue(keyword));
            // Binds on change, so keyword is committed when the browser fires change. That
            // typically happens as the input loses focus, which occurs before the search button's
            // click.
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => keyword = value, keyword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n    ");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn btn-primary btn-user btn-block");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Search()));
            builder.AddMarkupContent(20, "<span class=\"oi oi-magnifying-glass\"></span> Buscar");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n<br>");

            if (usuarios != null)
            {
                builder.OpenElement(22, "ul");
                foreach (var encontrado in usuarios)
                {
                    builder.OpenElement(24, "li");
                    builder.OpenElement(26, "a");
                    // foreach gives each iteration its own variable, so each link's lambda
                    // captures its own name.
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetUser(encontrado)));
                    builder.AddContent(29, encontrado);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(30, "center");
            builder.OpenElement(32, "table");
            builder.AddMarkupContent(34, TableHeader);
            builder.OpenElement(35, "tbody");
            foreach (var data in users)
            {
                builder.OpenElement(37, "tr");

                builder.OpenElement(39, "td");
                builder.OpenElement(41, "a");
                builder.AddContent(43, data.user);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n\r\n                    ");

                builder.OpenElement(45, "td");
                builder.OpenElement(47, "a");
                // Booleans render through ToString, so these cells read True or False.
                builder.AddContent(49, data.Enable);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(50, "\r\n\r\n                    ");

                builder.OpenElement(51, "td");
                builder.OpenElement(53, "a");
                builder.AddContent(55, data.IsLocked);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n\r\n                    ");

                builder.OpenElement(57, "td");
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "class", "btn");
                builder.AddAttribute(61, "title", "Ver info");
                // Same navigation as the search links, using this row's user name.
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetUser(data.user)));
                builder.OpenComponent<FeatherInfo>(64);
                builder.AddAttribute(65, "Color", "blue");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n\r\n                    ");

                builder.OpenElement(67, "td");
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "btn");
                builder.AddAttribute(71, "title", "Eliminar");
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => alertaDelete(data.user)));
                builder.OpenComponent<FeatherTrash2>(74);
                builder.AddAttribute(75, "Color", "red");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Replaces the placeholder list. An exception from GetFromJsonAsync, such as one caused by
        /// a non-success status, is not caught here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            users = await Cliente.GetAllUsers();
        }

        /// <summary>
        /// Returns Task, so the button callback awaits it. A null or empty keyword leaves the
        /// results hidden without calling the server, which also keeps null away from
        /// Uri.EscapeDataString.
        /// </summary>
        async Task Search()
        {
            usuarios = null;
            if (!string.IsNullOrEmpty(keyword))
            {
                usuarios = await Cliente.Search(keyword);
                StateHasChanged();
            }
        }

        void GetUser(string s)
        {
            // Encodes '@' as %40 and '.' as %_ before building the route. For example, "ana.perez"
            // navigates to /Usuario/ana%_perez, which Usuario turns back into "ana.perez".
            // forceLoad false keeps the navigation inside the running app.
            NavigationManager.NavigateTo("/Usuario/" + s.Replace("@", "%40").Replace(".", "%_"), false);
        }

        /// <summary>
        /// Asks for confirmation, deletes, then reloads the whole list. Because the callback
        /// returns a Task, Blazor re-renders when it completes and the table shows the new list.
        /// </summary>
        public async Task alertaDelete(string user)
        {
            var result = await Swal.FireAsync(new SweetAlertOptions
            {
                Title = "¿Está seguro?",
                Text = "Se eliminará este usuario",
                Icon = SweetAlertIcon.Warning,
                ShowCancelButton = true,
                ConfirmButtonText = "Eliminar",
                CancelButtonText = "Cancelar",
            });

            // Cancels only when the result has no value and a dismiss reason is set. A non-empty
            // value, or an empty value with no dismiss reason, proceeds to delete.
            if (String.IsNullOrEmpty(result.Value))
            {
                if (result.Dismiss != null)
                {
                    return;
                }
            }
            // The bool result is ignored, and the list is reloaded whether or not the delete
            // succeeded.
            await Cliente.DeleteUser(user);
            users = await Cliente.GetAllUsers();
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
