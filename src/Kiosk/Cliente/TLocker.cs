/*
 * Holds an array of LockerCU entries and raises OnChange only when IsChange is called; assigning
 * LockerCUs notifies no one.
 */
using System;
using PrivoTra.Shared.Locker;

namespace PrivoTra.Kiosk.Cliente
{
    public class TLocker
    {
        private LockerCU[] _locker;

        public LockerCU[] LockerCUs
        {
            get { return _locker; }
            set { _locker = value; }
        }

        public event EventHandler OnChange;

        public void IsChange()
        {
            OnChange?.Invoke(this, null);
        }

    }
}
