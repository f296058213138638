/*
 * Small client for email verification: each method posts with no body to an auth endpoint and
 * reports only whether the status code was a success.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace PrivoTra.Client.Authentication
{
    public class TAuthCliente
    {
        private readonly HttpClient _http;

        public TAuthCliente(HttpClient http)
        {
            _http = http;
        }

        public async Task<bool> Verificar(string code)
        {
            return (await _http.PostAsync("api/auth/verify/" + code, null)).IsSuccessStatusCode;
        }

        public async Task<bool> SendConfirmation()
        {
            return (await _http.PostAsync("api/auth/confirmation", null)).IsSuccessStatusCode;
        }
    }
}
