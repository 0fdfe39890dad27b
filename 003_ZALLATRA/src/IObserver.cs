/*
 * Receives changes in connectivity status through StatusChanged.
 */
using System;


namespace ZALLATRA
{
    public interface IObserver
    {
        void StatusChanged(ConnectivityStatus status);
    }
}
