/*
 * Turns raw diagnostic log text into property and resource lists. Each line is wrapped in a
 * DiagLogProperty or DiagLogResource, and a line is kept only when that object's Parse returns
 * true. Malformed lines are dropped silently instead of failing the whole parse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    internal class DiagLogUtils
    {
        /// <summary>
        /// Parse string with format "name:value" and convert it in properties item list.
        /// </summary>
        /// <param name="propertiesStr">Properties string</param>
        /// <returns>DiagLogProperty list</returns>
        public static List<DiagLogProperty> ParseProperties(string propertiesStr)
        {
            var properties = new List<DiagLogProperty>();
            // Empty entries are not removed here, so blank lines reach DiagLogProperty and must be
            // rejected by its Parse. A null input throws on Trim.
            var allProperties = propertiesStr.Trim().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (var prop in allProperties)
            {
                var diagLogProperty = new DiagLogProperty(prop);
                if (diagLogProperty.Parse())
                {
                    properties.Add(diagLogProperty);
                }
            }
            return properties;
        }

        /// <summary>
        /// Parse string with format "date message" and convert it in resource item list.
        /// </summary>
        /// <param name="resourcesStr">Resource string</param>
        /// <returns>DiagLogResource list</returns>
        public static List<DiagLogResource> ParseResources(string resourcesStr)
        {
            var resources = new List<DiagLogResource>();
            // Each ">>>" marker starts a group. The group's first line is taken as the date for
            // every resource in it.
            var resourcesGroupedByDate = resourcesStr.Trim().Split(new string[] { ">>>" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var resourcesByDate in resourcesGroupedByDate)
            {
                var resourcesLines = new List<string>(resourcesByDate.Trim().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                if (resourcesLines.Any())
                {
                    var date = resourcesLines[0];
                    resourcesLines.RemoveAt(0);
                    var index = string.Empty;
                    // Only the first line starting with "INDEX" counts. Its value is the text
                    // between the first and second colon, so "INDEX:3" gives "3" and "INDEX:3:x"
                    // also gives "3". The value is not trimmed.
                    var indexLine = resourcesLines.Find((str) => { return str.StartsWith("INDEX"); });
                    if (!string.IsNullOrEmpty(indexLine) && indexLine.Contains(":"))
                    {
                        index = indexLine.Split(':')[1];
                    }
                    // Removing the index line keeps it from being parsed as a resource. When no
                    // such line exists, nothing is removed and the index stays empty.
                    resourcesLines.Remove(indexLine);
                    foreach (var resourceStr in resourcesLines)
                    {
                        var diagLogResource = new DiagLogResource(resourceStr, index, date);
                        if (diagLogResource.Parse())
                        {
                            resources.Add(diagLogResource);
                        }
                    }
                }
            }
            return resources;
        }
    }
}
