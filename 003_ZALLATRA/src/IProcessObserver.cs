/*
 * Names a process and says whether to watch for it starting, closing, or both.
 */
using System;

namespace ZALLATRA
{
    interface IProcessObserver
    {
        String ProcessName { get; }
        Boolean ListenStart { get; }
        Boolean ListenClose { get; }
    }
}
