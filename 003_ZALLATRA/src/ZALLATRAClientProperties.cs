/*
 * Holds a client process id together with its connected socket client.
 */
using System;

namespace ZALLATRA
{
    class ZALLATRAClientProperties
    {
        public Int32 pid { get; set; }
        public ConnectedSocketClient socketClient { get; set; }
    }
}
