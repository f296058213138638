/*
 * A locker user's profile: verified flag, lock flag and the zero-based boxes held.
 */
namespace PrivoTra.Shared.Locker
{
    public class LockerUserPerfil
    {
        public string user { get; set; }
        public bool Enable { get; set; }
        public bool IsLocked { get; set; }
        public int[] Boxses { get; set; }
    }
}
