/*
 * An exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace ZALLATRA
{
    public class KeyTextNotFoundException : Exception
    {
        public KeyTextNotFoundException(string message) : base(message)
        {

        }
    }
}
