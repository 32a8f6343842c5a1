// Stand-in for the vendor's licence check, whose licence format is not known here: it refuses every
// licence.
namespace ESSaverBase
{
    /// <summary>
    /// The licence check.
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// Always false: no licence file passes this stand-in.
        /// </summary>
        public static bool RegistrationOK(string licenseFile, string key, string machineName)
        {
            return false;
        }
    }
}
