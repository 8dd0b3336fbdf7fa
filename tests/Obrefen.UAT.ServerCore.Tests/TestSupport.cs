using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using Npgsql;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;
using Xunit;

// The managers read and write their settings files in the working directory, which is the process's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrefen.UAT.ServerCore.Tests
{
    /// <summary>
    /// What the tests share: a working directory holding copies of the shipped settings files,
    /// unique names, and the XML the UI exchanges with the managers.
    /// </summary>
    internal static class TestSupport
    {
        /// <summary>
        /// These are copied from the build output into a fresh working directory.
        /// </summary>
        public static readonly string[] SettingsFiles = { "UAT.config", "UATSchedule.config", "views.xml" };

        /// <summary>
        /// Runs once, before any test code in this assembly. Tests then change only the copies and
        /// never the shipped files.
        /// </summary>
        [ModuleInitializer]
        internal static void UseShippedSettings()
        {
            string workDir = Path.Combine(Path.GetTempPath(), Unique("uat-tests-"));
            Directory.CreateDirectory(workDir);
            foreach (string file in SettingsFiles)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(workDir, file));
            }
            // This changes the process-wide directory, so relative names such as "UAT.config"
            // resolve to the copies.
            Directory.SetCurrentDirectory(workDir);
        }

        /// <summary>
        /// Runs SQL on the database that UAT.config names, for data the tests set up or check
        /// beside the managers; returns the first column of the first row.
        /// </summary>
        public static object Sql(string sql)
        {
            XmlDocument config = new XmlDocument();
            config.Load("UAT.config");
            // The connection string is read from the working copy of the config. SelectSingleNode
            // gives null when there is no DBConnection element.
            using (NpgsqlConnection connection = new NpgsqlConnection(config.SelectSingleNode("//DBConnection").InnerText))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                // ExecuteScalar gives null when there are no rows.
                return command.ExecuteScalar();
            }
        }

        public static string Unique(string prefix)
        {
            // Ten hex digits of a new Guid. For example, Unique("a") is "a" followed by ten hex
            // digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static string NewMacAddress()
        {
            // The first six bytes of a new Guid, written as six colon-separated hex pairs.
            byte[] bytes = Guid.NewGuid().ToByteArray();
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
        }

        public static string ToXml<T>(T value)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        public static T FromXml<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Puts printers of a model into the database in their model group, as discovery does.
        /// </summary>
        public static CPrinterCollection AddDiscoveredPrinters(string modelGroupName, int count)
        {
            CPrinterGroup modelGroup = new CPrinterGroup();
            modelGroup.GroupName = modelGroupName;
            for (int i = 0; i < count; i++)
            {
                modelGroup.printerCollection.Add(new CPrinter { MacAddress = NewMacAddress(), IPAddress = "127.0.0." + (10 + i), PrinterName = "printer " + i, PrinterModel = modelGroupName });
            }
            new CPrintersData().AddPrinters(modelGroup, false);
            return modelGroup.printerCollection;
        }

        /// <summary>Puts a printer stand-in into the database in its model group, as discovery does.</summary>
        public static CPrinter AddDiscoveredPrinter(TestPrinter printer, string model)
        {
            CPrinterGroup modelGroup = new CPrinterGroup { GroupName = model };
            modelGroup.printerCollection.Add(new CPrinter { MacAddress = printer.MacAddress, IPAddress = printer.Address, PrinterName = "printer " + printer.Address, PrinterModel = model });
            new CPrintersData().AddPrinters(modelGroup, false);
            // This returns the object that was added, not one read back from the database.
            return modelGroup.printerCollection[0];
        }
    }
}
