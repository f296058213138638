/*
 * Availability of one box: its zero-based index and whether a user holds it.
 */
namespace PrivoTra.Shared.Description
{
    public class BoxState
    {
        public int Box { get; set; }
        public bool IsAssigned { get; set; }
    }
}
