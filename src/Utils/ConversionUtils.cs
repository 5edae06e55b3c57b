/*
 * Turns a string of hex digit pairs into bytes, for example "0AFF" into 0x0A and 0xFF.
 */
using System;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Utils
{
    class ConversionUtils
    {
        public static byte[] HexStringToByteArray(string hexString)
        {
            int numChars = hexString.Length;
            byte[] bytes = new byte[numChars / 2];

            // An odd length is logged as critical and thrown as SecurityException. A pair that is
            // not hex makes Convert.ToByte throw FormatException.
            if (numChars % 2 != 0)
            {
                Logger.Log(Logger.LogSeverity.Critical, "[HexStringToByteArray] Invalid hex string detected");
                throw new System.Security.SecurityException("Invalid hex string detected");
            }

            for (int i = 0; i < numChars; i += 2)
                bytes[i/2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            return bytes;
        }
    }
}
