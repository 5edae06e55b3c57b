// Stand-in for LSCDiags/EvritraDiagnosticsCLI.exe, the hardware diagnostics program the plug-in
// drives. It tests no device: it pretends to be the machine that machine.xml beside it describes,
// answers the command lines the plug-in sends in the formats the plug-in parses (resource listing,
// module version, test runs, and the storage recovery tool), writes the diagnostics log of each
// test run, holds the CLI's named mutex while it runs, stops the current
// test on the line "A" on standard input or on Ctrl+C, and lingers about a second before it exits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Mono.Unix;
using Mono.Unix.Native;

static class Program
{
    const string MutexName = @"Global\{2194ABA1-BFFA-4e6b-8C26-D191BB16F9E6}";

    static XElement machine;
    static volatile bool stopRequested;

    static int Main(string[] args)
    {
        using (var mutex = new Mutex(true, MutexName))
        {
            machine = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.xml"));
            // Ctrl+C arrives here as SIGINT, which Mono's CancelKeyPress does not see without a terminal.
            var interrupt = new UnixSignal(Signum.SIGINT);
            new Thread(() => { interrupt.WaitOne(); stopRequested = true; }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (line.Trim() == "A") stopRequested = true;
                }
            }) { IsBackground = true }.Start();

            var modules = args.Where(a => a.StartsWith("-M")).Select(a => a.Substring(2)).ToList();
            if (args.Contains("-v"))
            {
                Console.WriteLine(modules[0] + " module version " + (string)machine.Attribute("version"));
            }
            else if (args.Contains("-R"))
            {
                foreach (var module in modules) ListResources(module);
            }
            else if (args.Contains("-Trecover"))
            {
                Recover(args);
            }
            else if (modules.Count > 0)
            {
                RunTests(args);
            }
            Console.Out.Flush();
            // The plug-in reads the exit code once the output has ended, so it stays a moment.
            Thread.Sleep(1000);
            mutex.ReleaseMutex();
        }
        return 0;
    }

    static IEnumerable<XElement> Devices(string module) =>
        machine.Elements("module").Where(m => (string)m.Attribute("id") == module).Elements("device");

    static string TestId(XElement test) =>
        (string)test.Parent.Parent.Attribute("number") + "." + (string)test.Attribute("diagnostic") + "." + (string)test.Attribute("number");

    static void ListResources(string module)
    {
        foreach (var device in Devices(module))
        {
            Console.WriteLine("ID:::" + (string)device.Attribute("id"));
            Console.WriteLine("DISPLAY_NAME:::" + (string)device.Attribute("name"));
            Console.WriteLine("UDI:::" + (string)device.Attribute("udi"));
            foreach (var property in device.Elements("property"))
                Console.WriteLine((string)property.Attribute("key") + ":::" + (string)property.Attribute("value"));
            foreach (var test in device.Elements("test"))
                Console.WriteLine("TEST_" + (string)test.Attribute("name") + ":::" + TestId(test) + ":::" + (string)test.Attribute("short") + ":::1");
        }
    }

    /// <summary>
    /// Runs one suite per -M, on the device and tests of the -Q and -E lists that follow it
    /// ("-Q&lt;device&gt;,&lt;short&gt;,..."), printing the live lines and writing the log.
    /// </summary>
    static void RunTests(string[] args)
    {
        var suites = new List<Tuple<string, string, List<string>>>();
        foreach (var arg in args)
        {
            if (arg.StartsWith("-M"))
                suites.Add(Tuple.Create(arg.Substring(2), "", new List<string>()));
            else if ((arg.StartsWith("-Q") || arg.StartsWith("-E")) && suites.Count > 0)
            {
                var list = arg.Substring(2).Split(',');
                var suite = suites[suites.Count - 1];
                suites[suites.Count - 1] = Tuple.Create(suite.Item1, list[0], suite.Item3.Concat(list.Skip(1)).ToList());
            }
        }

        var log = new Log();
        var start = DateTime.Now;
        log.Header(machine, start);
        var anyFailed = false;
        foreach (var suite in suites)
        {
            var device = Devices(suite.Item1).First(d => (string)d.Attribute("id") == suite.Item2);
            var tests = suite.Item3.Select(s => device.Elements("test").First(t => (string)t.Attribute("short") == s)).ToList();
            Console.WriteLine("STATE:::BeginDiagSuite");
            Console.WriteLine("MODULE:::" + suite.Item1);
            Console.WriteLine("SUITE_PROGRESS:::0");
            log.BeginModule(suite.Item1, device);
            var suiteFailed = false;
            for (var i = 0; i < tests.Count && !stopRequested; i++)
            {
                var result = RunTest(tests[i]);
                log.Test((string)tests[i].Attribute("name"), result, (double)tests[i].Attribute("seconds"));
                suiteFailed |= result == "failed";
                Console.WriteLine("SUITE_PROGRESS:::" + 100 * (i + 1) / tests.Count);
            }
            var code = ResultCode(suite.Item1, suiteFailed);
            Console.WriteLine("ANY_FAILED_TEST:::" + (suiteFailed ? "002" : "001"));
            Console.WriteLine("RESULT_CODE:::" + code);
            Console.WriteLine("STATE:::EndDiagSuite");
            log.EndModule(code);
            anyFailed |= suiteFailed;
            if (stopRequested) break;
        }
        var finalCode = ResultCode("final", anyFailed);
        log.Footer(finalCode, start);
        Console.WriteLine("FINAL_RESULT_CODE:::" + finalCode);
    }

    static string RunTest(XElement test)
    {
        Console.WriteLine("TEST_ID:::" + (string)test.Attribute("number"));
        Console.WriteLine("STATE:::CallingCLIInterface");
        var steps = 4;
        var watch = Stopwatch.StartNew();
        var result = (string)test.Attribute("result");
        for (var step = 0; step <= steps; step++)
        {
            while (watch.Elapsed.TotalSeconds < (double)test.Attribute("seconds") * step / steps && !stopRequested)
                Thread.Sleep(20);
            if (stopRequested)
            {
                result = "cancelled";
                break;
            }
            Console.WriteLine("PROGRESS:::" + 100 * step / steps);
        }
        if (result == "cancelled") Console.WriteLine("PROGRESS:::100");
        Console.WriteLine("RESULT:::" + result);
        Console.WriteLine("STATE:::FinishExecutionBlock");
        return result;
    }

    /// <summary>
    /// The storage recovery tool: "-l" lists the drives, "-r &lt;id&gt; ... --yes" recovers them in
    /// turn, finding the bad sectors machine.xml gives a drive and fixing as many as it says.
    /// </summary>
    static void Recover(string[] args)
    {
        if (args.Contains("-l"))
        {
            foreach (var device in Devices("storage"))
            {
                Console.WriteLine("Device Id " + (string)device.Attribute("id"));
                Console.WriteLine("Display Name " + (string)device.Attribute("name"));
            }
            return;
        }

        Console.WriteLine("Evritra Solution Center - bad sector recovery");
        Console.WriteLine("==============================================");
        var ids = args.SkipWhile(a => a != "-r").Skip(1).TakeWhile(a => a != "--yes");
        foreach (var device in ids.Select(id => Devices("storage").First(d => (string)d.Attribute("id") == id)))
        {
            var watch = Stopwatch.StartNew();
            var sectors = (long)device.Attribute("sectors");
            var bad = (int)device.Attribute("bad");
            var fixedSectors = (int)device.Attribute("fixed");
            Console.WriteLine("=> " + (string)device.Attribute("name"));
            Console.WriteLine("Started Operation: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            Console.WriteLine("Scanning...");
            var percent = 0;
            for (; percent < 100 && !stopRequested; percent += 25)
            {
                Console.WriteLine(percent + " %");
                while (watch.Elapsed.TotalSeconds < (double)device.Attribute("recoverSeconds") * (percent + 25) / 100 && !stopRequested)
                    Thread.Sleep(20);
            }
            var found = bad * percent / 100;
            var repaired = fixedSectors * percent / 100;
            Console.WriteLine("Number of sectors read: " + sectors * percent / 100);
            Console.WriteLine("Number of bad sectors found: " + found);
            Console.WriteLine("Number of fixed sectors: " + repaired);
            Console.WriteLine("Number of non fixed sectors: " + (found - repaired));
            Console.WriteLine("Operation status: " + (stopRequested ? "Canceled" : "Completed"));
            Console.WriteLine("Elapsed time: " + watch.Elapsed.ToString(@"hh\:mm\:ss"));
            if (stopRequested) break;
        }
        Console.WriteLine("Press any key to continue");
    }

    /// <summary>Twelve characters, a hyphen and six, as the plug-in expects.</summary>
    static string ResultCode(string name, bool failed) =>
        ("W" + name.ToUpperInvariant().Replace("_", "") + "00000000000").Substring(0, 12) + (failed ? "-FAILED" : "-PASSED");

    /// <summary>
    /// The diagnostics log, appended with CRLF line ends: the one the modern contract reads
    /// (&lt;CommonApplicationData&gt;/Evritra/LDiag/&lt;user&gt;/ldiag.log), and the older one under
    /// %LocalAppData%\Evritra\LDiag that the legacy contracts read, when LocalAppData is set.
    /// </summary>
    class Log
    {
        readonly List<string> paths = new List<string>
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "LDiag", Environment.UserName, "ldiag.log")
        };

        public Log()
        {
            var localAppData = Environment.GetEnvironmentVariable("LocalAppData");
            if (!string.IsNullOrEmpty(localAppData))
                paths.Add(Path.Combine(localAppData, "Evritra", "LDiag", "ldiag.log"));
        }

        static string Stamp(DateTime time) => time.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

        void Write(params string[] lines)
        {
            foreach (var path in paths)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                {
                    foreach (var line in lines) writer.Write(line + "\r\n");
                }
            }
        }

        public void Header(XElement machine, DateTime start)
        {
            Write("Begin Execution",
                  "Start Date and Time: " + Stamp(start),
                  "Application Version: " + (string)machine.Attribute("version"),
                  "Product Name: " + (string)machine.Attribute("product"),
                  "Machine Type-Model: " + (string)machine.Attribute("typeModel"),
                  "Machine Model: " + (string)machine.Attribute("model"),
                  "Serial Number: " + (string)machine.Attribute("serial"),
                  "BIOS Version: " + (string)machine.Attribute("bios"),
                  "Wired Ethernet Mac Address 1: " + (string)machine.Attribute("wired"),
                  "Wireless Mac Address 1: " + (string)machine.Attribute("wireless"));
        }

        public void BeginModule(string module, XElement device)
        {
            var lines = new List<string>
            {
                "+++",
                Stamp(DateTime.UtcNow) + "UTC " + module.ToUpperInvariant(),
                "UDI: " + (string)device.Attribute("udi"),
                "DISPLAY_NAME: " + (string)device.Attribute("name")
            };
            lines.AddRange(device.Elements("property").Select(p => (string)p.Attribute("key") + ": " + (string)p.Attribute("value")));
            lines.Add("START TESTS");
            Write(lines.ToArray());
        }

        public void Test(string name, string result, double seconds)
        {
            var status = result == "passed" ? "SUCCESS" : result == "cancelled" ? "ABORTED" : result.ToUpperInvariant();
            Write(Stamp(DateTime.UtcNow.AddSeconds(-seconds)) + "UTC START " + name,
                  Stamp(DateTime.UtcNow) + "UTC STOP " + name + " " + status + " " + seconds.ToString("0.000", CultureInfo.InvariantCulture));
        }

        public void EndModule(string code)
        {
            Write("STOP TESTS " + code);
        }

        public void Footer(string finalCode, DateTime start)
        {
            var end = DateTime.Now;
            Write("End Date and Time: " + Stamp(end),
                  "Final Execution",
                  "Final Result Code: " + finalCode,
                  "Time Taken:",
                  (end - start).ToString(@"hh\:mm\:ss"));
        }
    }
}
