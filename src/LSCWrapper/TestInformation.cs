using System;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// One test as the CLI lists it: "TEST_&lt;NAME&gt;:::&lt;module&gt;.&lt;diagnostic&gt;.&lt;test&gt;:::&lt;short&gt;:::&lt;supported&gt;",
    /// for example "TEST_RANDOM_SEEK_TEST:::1.1.3:::r:::1". The test number is its Id in the run
    /// output, the diagnostic id is "1" for quick and "2" for extended, and the short name is what
    /// -Q and -E take.
    /// </summary>
    public class TestInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string OriginalValue { get; set; }
        public string DiagnosticId { get; set; }
        public string ShortParameter { get; set; }
        public string Supported { get; set; }
        public string ModuleName { get; set; }
        public string GroupId { get; set; }

        public TestInformation ShallowCopy()
        {
            return (TestInformation)MemberwiseClone();
        }

        /// <summary>
        /// Returns null for a line that is not a test id of six parts. Name and Description are the
        /// translation tokens &lt;NAME&gt; and &lt;NAME&gt;_DESCRIPTION.
        /// </summary>
        public static TestInformation FromLSCOutputLine(string line)
        {
            var parts = line?.Trim().Split(new[] { ":::", "." }, StringSplitOptions.RemoveEmptyEntries);
            if (parts == null || parts.Length != 6 || !parts[0].StartsWith("TEST_"))
            {
                return null;
            }

            var name = parts[0].Substring("TEST_".Length);
            return new TestInformation
            {
                OriginalValue = line.Trim(),
                Name = name,
                Description = name + "_DESCRIPTION",
                DiagnosticId = parts[2],
                Id = parts[3],
                ShortParameter = parts[4],
                Supported = parts[5]
            };
        }
    }
}
