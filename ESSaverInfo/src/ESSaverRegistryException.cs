/*
 * Defines an application exception type that carries only a message, passed to its base.
 */
using System;
using Microsoft.Win32;
using System.Management;

namespace ESSaverInfo
{
    class ESSaverRegistryException : System.ApplicationException
    {
        public ESSaverRegistryException( string message) : base(message)
        {

        }

    }
}
