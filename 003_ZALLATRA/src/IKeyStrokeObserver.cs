/*
 * Observer notified of the key stroke it listens for, with a flag for blocking execution.
 */
using System;


namespace ZALLATRA
{
    interface IKeyStrokeObserver
    {
        KeyStroke ListenKey { get; }
        Boolean BlockExecution { get; }
        void KeyStrokeReceived(KeyStroke key);
    }
}
