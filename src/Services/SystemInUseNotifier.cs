/*
 * Keeps a system-in-use notice running for this object's lifetime. The constructor takes ownership
 * of a uniquely named mutex, then starts NotifySystemInUse.exe from the plugin's folder as the
 * logged-in user, passing the mutex name as its argument. Dispose releases the mutex and then
 * waits for the process to exit.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Evritra.HardwareScanPlugin.Extensions;
using Evritra.HardwareScanPlugin.SimpleProcess;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Services
{
    /// <summary>
    /// Displays the System In Use Dialog.
    /// </summary>
    class SystemInUseNotifier : IDisposable
    {
        readonly Mutex mutex;
        private readonly ProcessAsLoggedUser process;
        private bool alreadyDisposed;

        public SystemInUseNotifier()
        {
            // Adding a new Guid to the name gives each instance its own mutex.
            string mutexName = "NSIU-" + Guid.NewGuid();
            mutex = new Mutex(true, mutexName);
            string pluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            process = new ProcessAsLoggedUser();
            process.StartInfo.FileName = Path.Combine(pluginDirectory, "NotifySystemInUse.exe");
            process.StartInfo.Arguments = mutexName;
            process.StartInfo.CreateNoWindow = true;
            // Called before Start, so the executable is checked before it is launched.
            process.CheckEvritraSignature();
            process.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SystemInUseNotifier()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes any call after the first do nothing.
            if (alreadyDisposed) return;

            // A finalizer call skips the mutex and process and only sets the flag.
            if (disposing)
            {
                if (mutex != null)
                {
                    // Must run on the thread that ran the constructor, because only the owning
                    // thread may release a Mutex.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }

                if (process != null)
                {
                    process.WaitForExit();
                    process.Dispose();
                }
            }

            alreadyDisposed = true;
        }
    }
}
