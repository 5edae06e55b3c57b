/*
 * Impersonation levels from anonymous to delegation, numbered zero to three as in Win32.
 */
namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3
    }
}
