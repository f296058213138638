/*
 * Ties an access token to the zero-based box it opens.
 */
namespace PrivoTra.Shared.Locker
{
    public class TokenAccessBox
    {
        public int Box { get; set; }
        public string Token { get; set; }
    }
}
