using PrivoTra.Shared.Description;
using PrivoTra.Shared.Locker;
using System;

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

        public void IsChange()
        {
            OnChange?.Invoke(this, null);
        }

        public event EventHandler OnChange;
    }
}
