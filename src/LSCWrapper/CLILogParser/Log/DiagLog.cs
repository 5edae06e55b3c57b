/*
 * Reads the diagnostic log file, keeps the text of one execution block, and exposes header values,
 * the final result code and the parsed modules from that text. ParseLastExecution must be called
 * first, because every getter works on the stored block and sees null before it. Header getters
 * look up a label and return what follows its first colon, while Modules and FinalResultCode
 * reparse the block on each read. Those two getters also feed Status, so reading them again
 * updates the consolidated status again.
 */
using Evritra.HardwareScanPlugin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public class DiagLog
    {
        public DiagLogStatus Status = new DiagLogStatus(); //to store the consolidated module status result

        /// <summary>
        /// Gets the start date in format RegistryFormatDateTime.
        /// </summary>
        public string RegistryStartDateFormat
        {
            get
            {
                // Joins the raw and UTC start dates with a semicolon; ReadLastExecutionFromLog
                // compares only the part of the stored last scan date before the first semicolon,
                // which is where this format puts the raw date.
                return RawStartDateAndTime + ";" + UtcStartDateAndTime;
            }
        }

        public string RawStartDateAndTime
        {
            get
            {
                return GetHeaderProperty(LogConstants.START_DATE_TIME);
            }
        }

        public string UtcStartDateAndTime
        {
            get
            {
                // Converts the already reformatted start date, not the raw header value; with no
                // start date it returns an empty string.
                return GetFormattedDateTimeToUtc(StartDateAndTime);
            }
        }


        /// <summary>
        /// Gets the start date in format yyyy-MM-dd hh:mm:ss.
        /// </summary>
        public string StartDateAndTime
        {
            get
            {
                return GetFormattedDateTime(LogConstants.START_DATE_TIME);
            }
        }

        /// <summary>
        /// Gets the machine model.
        /// </summary>
        public string MachineModel
        {
            get
            {
                return GetHeaderProperty(LogConstants.MACHINE_MODEL_LABEL);
            }
        }

        /// <summary>
        /// Gets the the serial number.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return GetHeaderProperty(LogConstants.SERIAL_NUMBER_LABEL);
            }
        }

        /// <summary>
        /// Gets the BIOS version.
        /// </summary>
        public string BIOSVersion
        {
            get
            {
                return GetHeaderProperty(LogConstants.BIOS_VERSION_LABEL);
            }
        }

        /// <summary>
        /// Gets the supported Network interfaces.
        /// </summary>
        public Dictionary<string, string> NetworkInterfaces
        {
            get
            {
                var networkInterfaces = new Dictionary<string, string>();
                string propertyValue = string.Empty;
                Array otherMacConstants = new string[] {
                    LogConstants.WIRED_MAC_LABEL,
                    LogConstants.WIRELESS_MAC_LABEL };
                // For each label, probes "<label> 1", "<label> 2" and so on until the first one
                // with no value; with entries 1 and 2 present it reads 1, 2 and 3, then stops, so
                // an entry numbered after a gap is never reached.
                foreach (string constantValue in otherMacConstants)
                {
                    int i = 1;
                    do
                    {
                        string propertyName = constantValue + " " + Convert.ToString(i);
                        propertyValue = GetHeaderProperty(propertyName);
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            networkInterfaces.Add(propertyName, propertyValue);
                        }
                        i = i + 1;
                    }
                    while (!string.IsNullOrEmpty(propertyValue));
                }
                return networkInterfaces;
            }
        }

        /// <summary>
        /// Gets the Application version.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                return GetHeaderProperty(LogConstants.CLI_VERSION_LABEL);
            }
        }

        /// <summary>
        /// Gets the Product Name.
        /// </summary>
        public string ProductName
        {
            get
            {
                var productName = GetHeaderProperty(LogConstants.PRODUCT_NAME_LABEL);
                // Falls back to the machine type model label when the log has no product name.
                if (string.IsNullOrEmpty(productName))
                {
                    return GetHeaderProperty(LogConstants.MACHINE_TYPE_MODEL_LABEL);
                }
                else
                {
                    return productName;
                }
            }
        }
        /// <summary>
        /// Gets the end date in format yyyy-MM-dd hh:mm:ss.
        /// </summary>
        public string EndDateAndTime
        {
            get
            {
                return GetFormattedDateTime(LogConstants.END_DATE_TIME);
            }
        }

        /// <summary>
        /// Gets the final result code.
        /// </summary>
        public string FinalResultCode
        {
            get
            {
                // An empty block means no execution was found, which is recorded as aborted.
                if (string.IsNullOrEmpty(LogContent))
                {
                    Status.UpdateStatusIfMoreRelevant(DiagLogStatus.ABORTED);
                    return string.Empty;
                }

                string resultCode = string.Empty;

                // Only the first occurrence of the label is used; the regex runs on the trimmed
                // text after it, and its first match is the code.
                int finalResultStart = LogContent.IndexOf(LogConstants.FINAL_RESULT_CODE_LABEL);
                if (finalResultStart >= 0)
                {
                    string finalResultOutput = LogContent.Substring(finalResultStart + LogConstants.FINAL_RESULT_CODE_LABEL.Length).Trim();

                    Regex rx = new Regex(LogConstants.FINAL_RESULT_CODE_REGEX);
                    Match codeMatcher = rx.Match(finalResultOutput);
                    if (codeMatcher.Success)
                    {
                        resultCode = codeMatcher.Value;
                    }
                }
                
                // A label without a matching code is handled like a missing one: the status is
                // marked aborted and an empty string is returned.
                if(string.IsNullOrEmpty(resultCode))
                {
                    Status.UpdateStatusIfMoreRelevant(DiagLogStatus.ABORTED);
                }

                return resultCode;
            }
        }


        /// <summary>
        /// Gets the modules.
        /// </summary>
        public List<DiagLogModule> Modules
        {
            get
            {
                // Returns null when there is no content, and an empty list when there is no
                // module section.
                if (string.IsNullOrEmpty(LogContent))
                {
                    return null;
                }
                // The module section is taken from the start-module marker up to the
                // final-execution marker; each read builds fresh module objects, so changes to a
                // returned module are not kept.
                string moduleStr = StringUtils.Substring(LogContent, LogConstants.START_MODULE, LogConstants.FINAL_EXECUTION);
                if (string.IsNullOrEmpty(moduleStr))
                {
                    return new List<DiagLogModule>();
                }

                // Splitting on the module marker can leave a leading chunk that is empty or has no
                // module header; chunks whose Parse fails are neither added nor reported to
                // Status.
                string[] modulesList = moduleStr.Split(new[] { LogConstants.START_MODULE }, StringSplitOptions.None);
                List<DiagLogModule> moduleResultList = new List<DiagLogModule>();
                foreach (string moduleContent in modulesList)
                {
                    DiagLogModule module = new DiagLogModule(moduleContent);
                    if (module.Parse())
                    {
                        Status.UpdateStatusIfMoreRelevant(module.Status.ToString());
                        moduleResultList.Add(module);
                    }
                }
                return moduleResultList;
            }
        }

        /// <summary>
        /// Gets the path of the log file.
        /// </summary>
        private string Path => System.IO.Path.Combine(LogConstants.LOG_DIRECTORY, LogConstants.LOG_FILE_NAME);
        
        /// <summary>
        /// The selected execution block, after RemoveControlCharacters has been applied with tab,
        /// newline and carriage return and the result has been trimmed; null until
        /// ParseLastExecution runs.
        /// </summary>
        private string LogContent { get; set; }

        /// <summary>
        /// Reads the last execution from log file.
        /// </summary>
        /// <param name="logPath">The log path.</param>
        /// <returns>The last execution.</returns>
        protected virtual string ReadLastExecutionFromLog(string logPath, bool considerValidCancelation)
        {
            string lastExecution = string.Empty;

            // A missing file yields an empty block, which FinalResultCode reports as aborted.
            if (File.Exists(logPath))
            {
                string lastExecutionScan = string.Empty;
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (StreamReader sr = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    lastExecutionScan = sr.ReadToEnd();
                    if (considerValidCancelation)
                    {
                        // Only the text before the first semicolon of the stored last scan date is
                        // compared.
                        string lastScanDate = RegistryUtils.GetLastScanDate().Split(';').First();
                        if (!string.IsNullOrEmpty(lastScanDate))
                        {
                            // Picks the last block whose start date line holds that date; if none
                            // matches, the result is an empty string rather than another block, so
                            // a stored date missing from the log reads as no execution.
                            lastExecution = lastExecutionScan
                                       .Split(new string[] { LogConstants.BEGIN_EXECUTION }, StringSplitOptions.None)
                                       .ToList()
                                       .Where(log => log.Contains(LogConstants.START_DATE_TIME + ": " + lastScanDate))
                                       .LastOrDefault() ?? string.Empty;
                        }
                        else
                        {
                            // With no stored date the last block is used, as when cancellation is
                            // not considered; Split always returns at least one element, so Last
                            // does not throw.
                            lastExecution = lastExecutionScan
                                      .Split(new string[] { LogConstants.BEGIN_EXECUTION }, StringSplitOptions.None)
                                      .ToList()
                                      .Last();
                        }
                    }
                    else
                    {
                        lastExecution = lastExecutionScan
                                     .Split(new string[] { LogConstants.BEGIN_EXECUTION }, StringSplitOptions.None)
                                     .ToList()
                                     .Last();
                    }
                    
                    char[] unwantedCharactersToRemove = new char[] { '\t', '\n', '\r' };
                    lastExecution = StringUtils.RemoveControlCharacters(lastExecution, unwantedCharactersToRemove);
                }

            }
            return lastExecution.Trim();
        }

        public virtual void ParseLastExecution(bool considerValidCancelation)
        {
            this.LogContent = ReadLastExecutionFromLog(Path, considerValidCancelation);
        }

        private string GetHeaderProperty(string property)
        {
            // Takes the text from the label up to the next CRLF and splits it at the first colon
            // only, so a value that itself holds colons, such as a time, stays whole; text with no
            // colon gives an empty string.
            string headerStr = StringUtils.Substring(LogContent, property, "\r\n");
            if (!string.IsNullOrEmpty(headerStr))
            {
                var pair = headerStr.Trim().Split(":".ToCharArray(), 2);
                if (pair.Length == 2) { return pair[1].Trim(); }
            }
            return string.Empty;
        }

        private string GetFormattedDateTime(string property)
        {
            string headerDate = GetHeaderProperty(property);
            if(!string.IsNullOrEmpty(headerDate))
            {
                // Every 'T' in the header value is removed before it is reformatted from
                // DateUtils.CLI_TIMESTAMP_FORMAT to DateUtils.DEFAULT_OUTPUT_FORMAT; a missing
                // header returns an empty string without calling the formatter.
                return DateUtils.FormatTimestamp(headerDate.Trim().Replace("T",""), DateUtils.CLI_TIMESTAMP_FORMAT, DateUtils.DEFAULT_OUTPUT_FORMAT);
            }
            
            return string.Empty;
        }

        private string GetFormattedDateTimeToUtc(string dateProperty)
        {
            if (!string.IsNullOrEmpty(dateProperty))
            {
                return DateUtils.FormatTimestampToUtc(dateProperty);
            }
            return string.Empty;
        }
    }
}
