/*
 * Distinguishes primary tokens (1) from impersonation tokens (2), matching the Win32 values.
 */
namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    internal enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation = 2
    }
}
