/*
 * Tracks the most severe status seen across several diagnostic results. Each update moves forward
 * only along a fixed priority list. ToString reports the tracked status but never anything ranked
 * below success.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public class DiagLogStatus
    {
        public static readonly string SUCCESS = "success";
        public static readonly string NOT_APPLICABLE = "not_applicable";
        public static readonly string INVALID = "invalid";
        public static readonly string ABORTED = "aborted";
        public static readonly string SKIPPED = "skipped";
        public static readonly string WARNING = "warning";
        public static readonly string FAILURE = "failure";
        public static readonly string FAILED = "failed";
        /// <summary>
        /// Later position means higher priority. For example, "skipped" (2) followed by "aborted"
        /// (5) leaves "aborted", and a later "success" (4) does not lower it.
        /// </summary>
        private List<string> StatusPriorityOrder = new List<string>() { WARNING, NOT_APPLICABLE, SKIPPED, INVALID, SUCCESS, ABORTED, FAILURE, FAILED };
        private int CurrentStatusIndex = 0;         // StatusPriorityOrder[0] means warning

        public void UpdateStatusIfMoreRelevant(string status)
        {
            int priority = StatusPriorityOrder.IndexOf(status);
            // An unknown status gets index -1, which can never exceed the current index of at
            // least 0, so it is ignored.
            if (priority > CurrentStatusIndex)
            {
                CurrentStatusIndex = priority;
            }
        }

        /// <summary>
        /// Validates existing status and ensures that minimum  is "success"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            int indexMin = StatusPriorityOrder.IndexOf(SUCCESS);
            // This raise is stored in the field. A tracker left at "warning" (0) therefore reports
            // "success" (4) and stays at index 4 afterwards.
            CurrentStatusIndex = (CurrentStatusIndex >= indexMin ? CurrentStatusIndex : indexMin);

            return StatusPriorityOrder.ElementAt(CurrentStatusIndex);
        }
    }
}
