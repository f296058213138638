/*
 * Gives Blazor authorization the signed-in user by asking api/auth/user on every call. An empty
 * answer yields an anonymous identity. Otherwise the name and role entries become Name and Role
 * claims under the "Locker" authentication type, which marks the identity as authenticated.
 */
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;

namespace PrivoTra.Client.Authentication
{
    public class MOFAuthenticationStateProvider : AuthenticationStateProvider
    {
        private readonly HttpClient _http;

        public MOFAuthenticationStateProvider(HttpClient http)
        {
            _http = http;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var user = await _http.GetFromJsonAsync<Dictionary<string, string>>("api/auth/user");
            // A non-empty answer must hold both the name key and the role key, or the dictionary
            // indexer throws KeyNotFoundException.
            var identity = user.Count == 0 ? new ClaimsIdentity() : new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, user["name"]),
                new Claim(ClaimTypes.Role, user["role"])
            }, "Locker");
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }
    }
}
