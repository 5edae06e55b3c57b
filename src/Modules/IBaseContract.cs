/*
 * Declares one operation that builds and returns a PreviousResults contract value.
 */
using Evritra.Modern.Contracts.HardwareScan;

namespace Evritra.HardwareScanPlugin.Modules
{
    public interface IBaseContract
    {
        PreviousResults buildPreviousResults();
    }
}
