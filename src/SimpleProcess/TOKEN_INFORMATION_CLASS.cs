namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    /// <summary>
    /// Values are the native ones; only the session id is set on a token here.
    /// </summary>
    internal enum TOKEN_INFORMATION_CLASS
    {
        TokenSessionId = 12
    }
}
