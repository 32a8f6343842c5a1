/*
 * Registry-read error type that passes only a message to its base exception.
 */
namespace ESSaverProcess
{
    internal class ESSaverRegistryException : System.ApplicationException
    {
        public ESSaverRegistryException(string message)
            :
                base(message)
        {

        }
    }
}
