// Stand-in for NotifySystemInUse.exe, which shows the logged-on user that the system is in use
// while diagnostics run. This one shows nothing: it takes the name of the mutex the plug-in holds
// and exits once that mutex can no longer be opened. Under Mono named mutexes are not shared
// between processes, so here it cannot open it and ends at once.
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        while (Mutex.TryOpenExisting(args[0], out var mutex))
        {
            mutex.Dispose();
            Thread.Sleep(500);
        }
    }
}
