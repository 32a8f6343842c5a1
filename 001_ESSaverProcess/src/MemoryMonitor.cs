namespace ESSaverProcess
{
    internal class MemoryMonitor
    {
    }
}
