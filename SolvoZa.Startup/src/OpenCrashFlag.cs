/*
 * Plain data pair of an integer time and a process id.
 */
namespace SolvoZa.Startup
{
    internal class OpenCrashFlag
    {
        public int Time { get; set; }
        public int ProcessId { get; set; }
    }
}
