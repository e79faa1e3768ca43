/*
 * Observer with a settable Id that registers and unregisters its own delegates.
 */
using System;

namespace SelviTor.Client.Observers
{
    public interface IObserver
    {
        string Id { get; set; }

        void RegisterDelegates();

        void UnregisterDelegates();
    }
}
