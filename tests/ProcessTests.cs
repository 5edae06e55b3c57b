/*
 * Checks the system-in-use notifier's helper process and the signature check on executables. The
 * signature check is run on the signed helper and on an unsigned and an altered copy written
 * beside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using Evritra.HardwareScanPlugin.Extensions;
using Evritra.HardwareScanPlugin.Services;
using Evritra.HardwareScanPlugin.SimpleProcess;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class ProcessTests
    {
        private static readonly string Directory = Path.GetDirectoryName(typeof(PluginEntry).Assembly.Location);
        private static readonly string Notifier = Path.Combine(Directory, "NotifySystemInUse.exe");

        [Fact]
        public void NotifierStartsTheHelperAsTheLoggedUserAndWaitsForItsEnd()
        {
            var notifier = new SystemInUseNotifier();
            var helper = (ProcessAsLoggedUser)typeof(SystemInUseNotifier).GetField("process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifier);
            Assert.True(helper.Id > 0);

            notifier.Dispose();

            // Dispose returns once the helper has ended.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(helper.Id));
        }

        [Fact]
        public void SignatureCheckPassesTheSignedHelperOnly()
        {
            new Process { StartInfo = { FileName = Notifier } }.CheckEvritraSignature();

            var bytes = File.ReadAllBytes(Notifier);
            // The PE header's certificate table entry gives where the signature starts.
            var header = BitConverter.ToInt32(bytes, 0x3C) + 24;
            // Magic 0x20B means PE32+, whose data directories start at 112 instead of 96; the
            // certificate table follows four 8-byte entries.
            var entry = header + (BitConverter.ToUInt16(bytes, header) == 0x20B ? 112 : 96) + 4 * 8;
            var signatureStart = BitConverter.ToInt32(bytes, entry);

            var unsigned = Path.Combine(Directory, "Unsigned.exe");
            var withoutSignature = new byte[signatureStart];
            Array.Copy(bytes, withoutSignature, signatureStart);
            // Zeroing the entry clears both the certificate offset and its size, so this copy
            // declares no signature.
            Array.Clear(withoutSignature, entry, 8);
            File.WriteAllBytes(unsigned, withoutSignature);

            var altered = Path.Combine(Directory, "Altered.exe");
            // The flip comes after the unsigned copy was taken and lands halfway into the signed
            // bytes, so this copy still has its signature but no longer matches it.
            bytes[signatureStart / 2] ^= 0xFF;
            File.WriteAllBytes(altered, bytes);

            foreach (var copy in new[] { unsigned, altered })
            {
                Assert.Throws<SecurityException>(() => new ProcessAsLoggedUser { StartInfo = { FileName = copy } }.CheckEvritraSignature());
            }
        }
    }
}
