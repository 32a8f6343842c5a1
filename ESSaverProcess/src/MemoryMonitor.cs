namespace ESSaverProcess
{
    internal partial class MemoryMonitor
    {
    }
}
