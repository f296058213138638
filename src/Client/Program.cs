/*
 * Entry point of the WebAssembly client. It mounts App on the #app element and registers one
 * scoped HttpClient aimed at the host's base address. It then adds the shared services and runs
 * the host.
 */
using CurrieTechnologies.Razor.SweetAlert2;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PrivoTra.Client.Authentication;
using PrivoTra.Client.Cliente;
using Radzen;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrivoTra.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");
            builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
            AddServices(builder.Services);
            await builder.Build().RunAsync();
        }

        // Every service the pages inject but the HttpClient, which the host or the tests hand in.
        public static void AddServices(IServiceCollection services)
        {
            services.AddSingleton<TLocker>();
            services.AddScoped<TLockerCliente>();
            services.AddScoped<TAuthCliente>();
            services.AddScoped<MOFAuthenticationStateProvider>();
            // The provider is registered once as itself and forwarded under the base type. This
            // way AddBox, which injects the concrete class, and the cascading authentication state
            // share one scoped instance.
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<MOFAuthenticationStateProvider>());
            services.AddAuthorizationCore();
            services.AddCascadingAuthenticationState();
            services.AddScoped<NotificationService>();
            services.AddScoped<SweetAlertService>();
        }
    }
}
