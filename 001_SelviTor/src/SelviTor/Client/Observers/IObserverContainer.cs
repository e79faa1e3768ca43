/*
 * Holds a list of observers, adds them one at a time, and has its own register and unregister
 * delegate calls.
 */
using System.Collections.Generic;

namespace SelviTor.Client.Observers
{
    public interface IObserverContainer
    {
        List<IObserver> Observers { get; }

        void RegisterObserver(IObserver observer);

        void RegisterDelegates();

        void UnregisterDelegates();
    }
}
