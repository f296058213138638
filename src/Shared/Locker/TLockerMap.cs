/*
 * One box's zero-based index and its current state text, such as Libre.
 */
namespace PrivoTra.Shared.Locker
{
    public class TLockerMap
    {
        public int Box { get; set; }
        public string State { get; set; }
    }
}
