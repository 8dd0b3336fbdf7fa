using System;
using System.Diagnostics;
using System.IO;

namespace Obrefen.UAT.ServerCore.Tests
{
    /// <summary>
    /// A printer stand-in (stubs/printer) running at a loopback address, answering SNMP from a
    /// values file the test writes and serving a folder over HTTP.
    /// </summary>
    internal sealed class TestPrinter : IDisposable
    {
        public const string SupportedSysObjectId = "1.3.6.1.4.1.253.8.62.1.20.4.1";
        public const string SupportedModel = "Obrefen Phaser 8800";

        private readonly Process process;

        public string Address { get; }
        public string MacAddress { get; }
        public string Folder { get; }

        public TestPrinter(string address, string sysObjectId, string deviceDescription, params string[] moreValues)
        {
            Address = address;
            MacAddress = TestSupport.NewMacAddress();
            Folder = Path.Combine(Path.GetTempPath(), TestSupport.Unique("printer-"));
            Directory.CreateDirectory(Folder);
            string valuesFile = Path.Combine(Folder, "values.txt");
            File.WriteAllLines(valuesFile, new[]
            {
                "1.3.6.1.2.1.1.2.0 oid " + sysObjectId,
                "1.3.6.1.2.1.1.1.0 string " + deviceDescription,
                "1.3.6.1.2.1.1.5.0 string printer-" + address,
                "1.3.6.1.2.1.2.2.1.6.1 hex " + MacAddress,
                "1.3.6.1.2.1.25.3.2.1.3.1 string " + deviceDescription
            });
            // Lines from the caller go after the five fixed ones, written as given.
            File.AppendAllLines(valuesFile, moreValues);
            ProcessStartInfo start = new ProcessStartInfo("dotnet", string.Join(" ", Path.Combine(AppContext.BaseDirectory, "UATPrinterStandIn.dll"), address, valuesFile, Folder));
            start.RedirectStandardOutput = true;
            start.UseShellExecute = false;
            process = Process.Start(start);
            // Blocks on the first output line. Any other line, or null at end of stream, counts as
            // a failed start. The process is disposed before throwing because a constructor that
            // throws leaves the caller nothing to dispose.
            if (process.StandardOutput.ReadLine() != "ready")
            {
                Dispose();
                throw new InvalidOperationException("the printer stand-in at " + address + " did not start");
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
