// Stand-in for the Windows service control manager (System.ServiceProcess), used when not on Windows:
// raised by ServiceController.WaitForStatus when the service does not reach the state in time.
namespace System.ServiceProcess
{
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }
}
