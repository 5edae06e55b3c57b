/*
 * Looks up translated strings by key in a shared static resource manager, falling back to the key
 * when lookup yields null or fails, and sets the current thread's cultures, which those lookups
 * use.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin
{
	public class Localization
	{
		private Localization()
		{
		}

		public static ResourceManager CurrentResourceManager { get; set; }

		public static string tr(string key)
		{
			try
			{
				// An unset manager throws here and is caught, so the key is still returned.
				return CurrentResourceManager.GetString(key) ?? key;
			}
			catch
            {
				Logger.Log(Logger.LogSeverity.Error, "Localization: Unable to load resource manager.");
				return key;
			}
		}

		public static void updateCulture(string lang)
		{
			try
			{
				// An invalid name throws, leaving both cultures unchanged.
				var culture = new CultureInfo(lang);
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = culture;
			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.Error, "Unable to load locale error: {0}", e.Message);
			}
		}

		public static string TrimLineBreak(string text)
		{
			if (text == null)
			{
				return text;
			}
			// Trim already removes line breaks as whitespace; for example, " a\r\n" becomes "a".
			return text.Trim().TrimEnd(new[] { '\r', '\n' }).TrimStart(new[] { '\r', '\n' });
		}

	}
}
