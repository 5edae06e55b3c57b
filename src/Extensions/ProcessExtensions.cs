/*
 * Blocks a process from being launched unless its executable passes the certificate trust check.
 * Both extension overloads pass their StartInfo file name to one private check. For any status
 * other than Trusted, that check logs a critical entry and throws SecurityException. Callers must
 * invoke it before starting the process, because it never starts or stops anything itself.
 */
using System.Security;
using Evritra.CertificateValidation;
using Evritra.HardwareScanPlugin.SimpleProcess;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Extensions
{
    static class ProcessExtensions
    {
        private static void CheckEvritraSignature(string filename)
        {
            var trustStatus = FileValidator.GetTrustStatus(filename);
            // Any result other than Trusted blocks the start, not only an outright failure.
            if (trustStatus != TrustStatus.Trusted)
            {
                Logger.Log(Logger.LogSeverity.Critical, $"[PrepareProcess] {filename} is not signed by Evritra and won't be started! Its trust status is {trustStatus}");
                //Throw new security exception
                throw new SecurityException($"{filename} is not signed by Evritra and won't be started!");
            }
        }

        internal static void CheckEvritraSignature(this System.Diagnostics.Process process)
        {
            CheckEvritraSignature(process.StartInfo.FileName);
        }

        internal static void CheckEvritraSignature(this ProcessAsLoggedUser process)
        {
            CheckEvritraSignature(process.StartInfo.FileName);
        }
    }
}
