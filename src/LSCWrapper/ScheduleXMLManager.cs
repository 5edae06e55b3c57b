/*
 * Builds two Task Scheduler XML files for a requested scan time from a bundled template. Each
 * public method copies the once, daily, weekly or monthly template to both output paths. It then
 * edits each copy in turn: it drops top-level Signature elements, writes the start time into the
 * registration date and trigger, and sets the action to run reg.exe. The first file's action adds
 * the start value under the plug-in's Scheduler registry key; the second's, due one minute later,
 * deletes it. Every method writes the same two paths, so each call replaces the previous call's
 * output.
 */
using Evritra.Modern.Utilities.Services.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Evritra.Modern.Contracts.HardwareScan;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// Single shared instance; its methods use only the static paths below and the files they name.
    /// </summary>
    public sealed class ScheduleXMLManager
    {
        /// <summary>
        /// Output files go to the plug-in's ScheduleScan folder. Both generated task files live
        /// here, next to each other.
        /// </summary>
        private static readonly string kSchedulePath = Modules.BaseContract.kSchedulePath;
        /// <summary>
        /// Template paths are fixed when the class is first used, from the folder that holds the
        /// executing assembly.
        /// </summary>
        private static readonly string XMLOncePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ScheduleTemplate\Once.xml";
        private static readonly string XMLDailyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ScheduleTemplate\Daily.xml";
        private static readonly string XMLWeeklyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ScheduleTemplate\Weekly.xml";
        private static readonly string XMLMonthlyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ScheduleTemplate\Monthly.xml";
        /// <summary>
        /// Output for the task that sets the registry value; each Update method overwrites it.
        /// </summary>
        private static readonly string tempXMLPath = kSchedulePath + @"ScanTask.xml";
        /// <summary>
        /// Output for the companion task that removes the value one minute after the first task's
        /// start.
        /// </summary>
        private static readonly string deleteRegistryXMLPath = kSchedulePath + @"ScanTaskDelete.xml";

        #region Singleton
        private static readonly object _padlock = new object();
        private static ScheduleXMLManager _instance = null;
        private ScheduleXMLManager() { }
        public static ScheduleXMLManager Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so threads racing on
                // first access still share one instance; every later read also takes the lock.
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new ScheduleXMLManager();
                    }
                    return _instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a one-time pair: a TimeTrigger that starts at the requested time and ends twelve
        /// hours later, plus the delete copy shifted by one minute. For a time of 14:30, the start
        /// is 14:30:00 and the end 02:30:00 the next day.
        /// </summary>
        public void UpdateOnceXml(ScheduleScanRequest request)
        {
            try
            {
                // Overwrites both outputs with fresh template copies, so edits from an earlier
                // call never carry over.
                File.Copy(XMLOncePath, tempXMLPath, true);
                File.Copy(XMLOncePath, deleteRegistryXMLPath, true);
                if (File.Exists(tempXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempXMLPath);
                    XmlElement root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Removed before the edits below, so neither output keeps the template's
                        // Signature element.
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    // The template's elements are in the task namespace, and XPath 1.0 matches an
                    // unprefixed name only in no namespace, so every query uses the ns prefix
                    // bound here.
                    XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    string[] dateParts = request.ScheduleDate[0].Split(new char[] { '/' });
                    string[] timeParts = request.ScheduleTime.Split(new char[] { ':' });
                    // dateParts[0] is the month, [1] the day and [2] the year, and seconds are
                    // always zero; a missing part or non-numeric text throws and goes to the catch
                    // below.
                    DateTime start_time = new DateTime(Int32.Parse(dateParts[2]), Int32.Parse(dateParts[0]),
                                            Int32.Parse(dateParts[1]), Int32.Parse(timeParts[0]),
                                             Int32.Parse(timeParts[1]), 0);
                    DateTime end_time = start_time.AddHours(12);
                    // The sortable "s" format writes local time as yyyy-MM-ddTHH:mm:ss with no
                    // zone offset.
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:TimeTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:TimeTrigger//ns:EndBoundary", xnm).InnerText = end_time.ToString("s");
                    // %windir% is written as literal text in the file, not expanded here.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    // Adds the start value as a DWORD in the 32-bit registry view; /f overwrites
                    // any existing value without a prompt.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"add hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /t reg_dword /d 2 /f /reg:32";

                    // The first document is saved before the same XmlDocument is reloaded from the
                    // delete copy, which discards these edits from memory.
                    doc.Save(tempXMLPath);
                    doc.Load(deleteRegistryXMLPath);
                    root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    // Rebuilt for the reloaded document; the query paths are the same as above.
                    xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    start_time = start_time.AddMinutes(1);
                    // The end is taken from the shifted start, so 14:30 gives a start of 14:31 and
                    // an end of 02:31 the next day, and the delete task starts after the add task.
                    end_time = start_time.AddHours(12);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:TimeTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:TimeTrigger//ns:EndBoundary", xnm).InnerText = end_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    // Removes the start value from the same key and registry view.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"delete hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /f /reg:32";

                    doc.Save(deleteRegistryXMLPath);
                }
            }
            catch (Exception ex)
            {
                // All failures, including a bad date or time format, a missing template or a
                // missing XML node, are logged at Info level and passed on, so the caller does not
                // register the output files, which may be left as unedited template copies.
                Logger.Log(Logger.LogSeverity.Info, "[Exception] UpdateOnceXml - Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Daily pair: both copies get the CalendarTrigger start, the delete copy one minute later;
        /// every other trigger setting comes from the template unchanged.
        /// </summary>
        public void UpdateDailyXml(ScheduleScanRequest request)
        {
            try
            {
                // Same two output paths as UpdateOnceXml, now filled from the daily template.
                File.Copy(XMLDailyPath, tempXMLPath, true);
                File.Copy(XMLDailyPath, deleteRegistryXMLPath, true);
                if (File.Exists(tempXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempXMLPath);
                    XmlElement root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    string[] dateParts = request.ScheduleDate[0].Split(new char[] { '/' });
                    string[] timeParts = request.ScheduleTime.Split(new char[] { ':' });
                    // Same month/day/year and hour:minute parsing as UpdateOnceXml.
                    DateTime start_time = new DateTime(Int32.Parse(dateParts[2]), Int32.Parse(dateParts[0]),
                                            Int32.Parse(dateParts[1]), Int32.Parse(timeParts[0]),
                                                            Int32.Parse(timeParts[1]), 0);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    // Daily uses a CalendarTrigger, and no end boundary is written, so the trigger
                    // repeats with no end.
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"add hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /t reg_dword /d 2 /f /reg:32";

                    // Saved before the reload below replaces the in-memory document with the
                    // delete copy.
                    doc.Save(tempXMLPath);
                    doc.Load(deleteRegistryXMLPath);
                    root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    start_time = start_time.AddMinutes(1);
                    // A start of 23:59 moves to 00:00 on the next day in the delete copy.
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    // Removes the value that the first file's action sets.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"delete hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /f /reg:32";

                    doc.Save(deleteRegistryXMLPath);
                }
            }
            catch (Exception ex)
            { 
                Logger.Log(Logger.LogSeverity.Info, "[Exception] UpdateDailyXml - Exception: " + ex.Message);
                // Rethrows after logging, like the other Update methods, so the caller sees the
                // original exception.
                throw;
            }
        }

        /// <summary>
        /// Weekly pair: as in the daily case, but the weekday list under ScheduleByWeek is replaced
        /// by the single weekday of the start date.
        /// </summary>
        public void UpdateWeeklyXml(ScheduleScanRequest request)
        {
            try
            {
                File.Copy(XMLWeeklyPath, tempXMLPath, true);
                File.Copy(XMLWeeklyPath, deleteRegistryXMLPath, true);
                if (File.Exists(tempXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempXMLPath);
                    XmlElement root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    string[] dateParts = request.ScheduleDate[0].Split(new char[] { '/' });
                    string[] timeParts = request.ScheduleTime.Split(new char[] { ':' });
                    DateTime start_time = new DateTime(Int32.Parse(dateParts[2]), Int32.Parse(dateParts[0]),
                                            Int32.Parse(dateParts[1]), Int32.Parse(timeParts[0]),
                                                            Int32.Parse(timeParts[1]), 0);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    // FirstChild is the first node under ScheduleByWeek in the template; RemoveAll
                    // below clears its children and attributes before the one new weekday is
                    // added.
                    var childNode = root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", xnm).FirstChild;
                    // The element name is the DayOfWeek enum name, such as Tuesday, created in the
                    // task namespace; without it the element would be in no namespace, unlike the
                    // rest of the document.
                    var newElem = doc.CreateElement(start_time.DayOfWeek.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task");
                    childNode.RemoveAll();
                    childNode.AppendChild(newElem);
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"add hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /t reg_dword /d 2 /f /reg:32";

                    // Saved before the same XmlDocument is reloaded from the delete copy.
                    doc.Save(tempXMLPath);
                    doc.Load(deleteRegistryXMLPath);
                    root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    start_time = start_time.AddMinutes(1);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    childNode = root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", xnm).FirstChild;
                    // Recomputed from the shifted time: a 23:59 start on a Saturday puts Sunday in
                    // the delete copy.
                    newElem = doc.CreateElement(start_time.DayOfWeek.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task");
                    childNode.RemoveAll();
                    childNode.AppendChild(newElem);
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    // Removes the value that the first file's action sets.
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"delete hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /f /reg:32";

                    doc.Save(deleteRegistryXMLPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Info, "[Exception] UpdateWeeklyXml - Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Monthly pair: as in the daily case, plus the day-of-month entry set to the start date's
        /// day.
        /// </summary>
        public void UpdateMonthlyXml(ScheduleScanRequest request)
        {
            try
            {
                File.Copy(XMLMonthlyPath, tempXMLPath, true);
                File.Copy(XMLMonthlyPath, deleteRegistryXMLPath, true);
                if (File.Exists(tempXMLPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(tempXMLPath);
                    XmlElement root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    string[] dateParts = request.ScheduleDate[0].Split(new char[] { '/' });
                    string[] timeParts = request.ScheduleTime.Split(new char[] { ':' });
                    DateTime start_time = new DateTime(Int32.Parse(dateParts[2]), Int32.Parse(dateParts[0]),
                                            Int32.Parse(dateParts[1]), Int32.Parse(timeParts[0]),
                                            Int32.Parse(timeParts[1]), 0);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    // Writes the day number without padding, for example 5 or 31.
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByMonth//ns:DaysOfMonth//ns:Day", xnm).InnerText = start_time.Day.ToString();
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"add hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /t reg_dword /d 2 /f /reg:32";


                    // Saved before the same XmlDocument is reloaded from the delete copy.
                    doc.Save(tempXMLPath);
                    doc.Load(deleteRegistryXMLPath);
                    root = doc.DocumentElement;

                    // Remove signature
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "Signature")
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                    }

                    xnm = new XmlNamespaceManager(doc.NameTable);
                    xnm.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    // Parse and Update the SchedScan Time
                    start_time = start_time.AddMinutes(1);
                    root.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xnm).InnerText = start_time.ToString("s");
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xnm).InnerText = start_time.ToString("s");
                    // Recomputed after the shift, so a 23:59 start on the last day of a month puts
                    // day 1 in the delete copy.
                    root.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByMonth//ns:DaysOfMonth//ns:Day", xnm).InnerText = start_time.Day.ToString();
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xnm).InnerText = @"%windir%\System32\reg.exe";
                    root.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xnm).InnerText = @"delete hklm\SOFTWARE\Evritra\HardwareScanPlugin\Scheduler /v start /f /reg:32";

                    doc.Save(deleteRegistryXMLPath);
                }
            }
            catch (Exception ex)
            {
                // Logged at Info level and rethrown, so the caller sees the original exception.
                Logger.Log(Logger.LogSeverity.Info, "[Exception] UpdateMonthlyXml - Exception: " + ex.Message);
                throw;
            }
        }
    }
}
