// Stand-in for the Windows service control manager (System.ServiceProcess), used when not on Windows:
// the states a service can be in, with the Windows values.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }
}
