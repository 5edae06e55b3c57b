// Stand-in for Windows' schtasks.exe, the Task Scheduler's command line. It schedules nothing: it
// keeps the tasks it is given as files in the Tasks folder beside itself (as Windows keeps them in
// System32\Tasks), one file per task name, and removes them again, answering with schtasks' exit
// codes: 0 on success, 1 on an error.
//   /Create /TN <name> /XML <file> [/F]              keeps the task definition in the file
//   /Create /TN <name> /TR <command> /SC <schedule> ...  keeps the command line it was given
//   /Delete /TN <name> /F                            removes the task
using System;
using System.IO;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        string Option(string option)
        {
            var index = Array.FindIndex(args, a => a.Equals(option, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
        bool Has(string option) => args.Any(a => a.Equals(option, StringComparison.OrdinalIgnoreCase));

        var name = Option("/TN");
        if (name == null)
        {
            return Error("Invalid syntax. /TN is required.");
        }
        var task = Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory, "Tasks" }.Concat(name.Split('\\')).ToArray());

        if (Has("/Create"))
        {
            if (File.Exists(task) && !Has("/F"))
            {
                return Error("Cannot create a file when that file already exists.");
            }
            var xml = Option("/XML");
            if (xml != null && !File.Exists(xml))
            {
                return Error("The system cannot find the file specified.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(task));
            if (xml != null)
                File.Copy(xml, task, true);
            else
                File.WriteAllText(task, string.Join(" ", args));
            Console.WriteLine("SUCCESS: The scheduled task \"" + name + "\" has successfully been created.");
            return 0;
        }
        if (Has("/Delete"))
        {
            if (!File.Exists(task))
            {
                return Error("The system cannot find the file specified.");
            }
            File.Delete(task);
            Console.WriteLine("SUCCESS: The scheduled task \"" + name + "\" was successfully deleted.");
            return 0;
        }
        return Error("Invalid syntax.");
    }

    static int Error(string message)
    {
        Console.WriteLine("ERROR: " + message);
        return 1;
    }
}
