/*
 * Declares a class with no members or behavior.
 */
namespace PrivoTra.Shared.Locker
{
    public class LockerCU
    {
    }
}
