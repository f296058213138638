/*
 * Holds shared locker CU data with a manual change notification, and wraps HttpClient so that each
 * locker operation becomes one REST call under api/. Pages call TLockerCliente. Its read methods
 * deserialize JSON and throw on a non-success status. Its bool methods report the status code as
 * true or false instead of throwing.
 */
using PrivoTra.Shared.Description;
using PrivoTra.Shared.Locker;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace PrivoTra.Client.Cliente
{
    public class TLocker
    {
        LockerCU[] _locker;
        public LockerCU[] LockerCUs
        {
            get
            {
                return _locker;
            }
            set
            {
                _locker = value;
            }
        }

        /// <summary>
        /// Raises OnChange with null EventArgs. Setting LockerCUs does not raise it, so callers
        /// invoke this themselves after replacing the array.
        /// </summary>
        public void IsChange()
        {
            OnChange?.Invoke(this, null);
        }

        public event EventHandler OnChange;
    }

    public class TLockerCliente
    {
        private readonly HttpClient _http;

        public TLockerCliente(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Escapes the user name as a single path segment, so characters such as '/' or '?' stay
        /// inside it. For example, "a b" becomes api/users/a%20b.
        /// </summary>
        private static string UserPath(string user)
        {
            return "api/users/" + Uri.EscapeDataString(user);
        }

        public Task<LockerUserPerfil> GetBoxFromUser(string user)
        {
            return _http.GetFromJsonAsync<LockerUserPerfil>(UserPath(user));
        }

        public Task<BoxState[]> GetBoxesFixedState()
        {
            return _http.GetFromJsonAsync<BoxState[]>("api/boxes");
        }

        /// <summary>
        /// Returns false for any non-2xx status, but transport failures still throw. The other bool
        /// methods below follow the same pattern.
        /// </summary>
        public async Task<bool> SetUserToBox(string user, int box)
        {
            return (await _http.PostAsync($"{UserPath(user)}/boxes/{box}", null)).IsSuccessStatusCode;
        }

        public async Task<bool> SetUserRemoveBox(string user, int box)
        {
            return (await _http.DeleteAsync($"{UserPath(user)}/boxes/{box}")).IsSuccessStatusCode;
        }

        public async Task<bool> SetLockUser(string user)
        {
            return (await _http.PostAsync($"{UserPath(user)}/lock", null)).IsSuccessStatusCode;
        }

        public async Task<bool> DeleteUser(string user)
        {
            return (await _http.DeleteAsync(UserPath(user))).IsSuccessStatusCode;
        }

        public Task<List<LockerUserPerfil>> GetAllUsers()
        {
            return _http.GetFromJsonAsync<List<LockerUserPerfil>>("api/users");
        }

        public Task<string[]> Search(string keyword)
        {
            return _http.GetFromJsonAsync<string[]>("api/search?keyword=" + Uri.EscapeDataString(keyword));
        }

        public Task<LockerUserPerfil> GetMyBox()
        {
            return _http.GetFromJsonAsync<LockerUserPerfil>("api/my/box");
        }

        public Task<TokenAccessBox[]> GetMyTokenKey()
        {
            return _http.GetFromJsonAsync<TokenAccessBox[]>("api/my/tokens");
        }

        public Task<TLockerMap> GetBoxConfig(int box)
        {
            return _http.GetFromJsonAsync<TLockerMap>($"api/boxes/{box}");
        }

        /// <summary>
        /// The returned task completes with the response, and its status code is not inspected, so
        /// callers learn only that the call finished.
        /// </summary>
        public Task SetBoxConfig(TLockerMap config)
        {
            return _http.PutAsJsonAsync("api/boxes", config);
        }

        /// <summary>
        /// Reads the response body as text without checking the status code.
        /// </summary>
        public async Task<string> GenerateTokenKey(int box)
        {
            return await (await _http.PostAsync($"api/boxes/{box}/token", null)).Content.ReadAsStringAsync();
        }

        public Task OpenLocker(int cu, int door, string user, string pass)
        {
            return _http.PostAsJsonAsync($"api/locker/{cu}/{door}", new { user, pass });
        }
    }
}
