using System.ComponentModel;

namespace ESSaverBase
{
    /// <summary>
    /// This class has the process statusses
    /// </summary>
    [Description("This class has the process statusses")]
    public sealed class ProcessStatus
    {
        /// <summary>
        /// These are plain string constants, separate from the ApplicationStatus enum that the
        /// applications use.
        /// </summary>
        public static readonly string Active = "Active";
        public static readonly string Inactive = "Inactive";
        public static readonly string Suspended = "Suspended";
    }
}
