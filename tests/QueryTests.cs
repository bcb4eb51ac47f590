using System.IO;
using Xunit;

namespace IA.Tests
{
    public class QueryTests : IARun
    {
        private const string strUUID = "0f8fad5b-d9cb-469f-a165-70867728950e";

        public QueryTests()
        {
            Bios("Acme", "Model 7", "SN123", strUUID);
        }

        /// <summary>
        /// What a command printed after the copyright lines
        /// </summary>
        private string Answer(params string[] strArgs)
        {
            string strOutput = Run(strArgs);
            return strOutput.Substring(File.ReadAllText(Path.Combine(IADir, "Copyright.txt")).Length + 1);
        }

        [Fact]
        public void QueriesPrintTheSelectedValues()
        {
            string strAll = "Acme\nModel 7\nSN123\n" + strUUID + "\n";
            Assert.Equal(strAll, Answer("-query", "select * from system_summary.system_summary"));
            // The space-separated short form names the same table as the select statement and
            // gives the same four values
            Assert.Equal(strAll, Answer("-query", "system summary.system summary"));
            Assert.Equal("Model 7\n", Answer("-query", "system_summary.system_summary.system_model"));
            // Column names match regardless of case, and short and qualified names can be mixed;
            // values print one per line in the order selected
            Assert.Equal("Acme\n" + strUUID + "\n", Answer("-query", "SELECT System_Vendor, system_summary.system_summary.uuid FROM system_summary.system_summary"));
        }

        [Fact]
        public void QueryWithFilenameWritesTheRows()
        {
            // The ".xml" extension is added to the -filename value
            Run("-query", "system_summary.system_summary.system_model", "-filename", "q");
            Assert.Contains("<GATHERED_DATA><ITEMS><ITEM ID=\"system_summary.system_summary.system_model\">Model 7</ITEM></ITEMS></GATHERED_DATA>", ReadFile("q.xml"));
        }

        [Fact]
        public void BadQueriesPrintWhatIsWrong()
        {
            Assert.Equal("Error: Unknown table: nosuch.table\n", Answer("-query", "nosuch.table"));
            Assert.Equal("Error: Unknown column: nosuch\n", Answer("-query", "select system_vendor, nosuch from system_summary.system_summary"));
            Assert.StartsWith("Error: Not a statement", Answer("-query", "select system_vendor"));
            // Run is used instead of Answer because this message comes first in the output, ahead
            // of the usage text
            Assert.StartsWith("No query statement was given.\n-query", Run("-query"));
        }

        [Fact]
        public void DriversGiveOneRowEach()
        {
            // Creates two service keys in this run's registry store only, so other tests never see
            // them
            CSharp(@"foreach (string s in new string[] { ""alpha"", ""beta"" }) Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@""SYSTEM\CurrentControlSet\Services"").CreateSubKey(s);");
            // RemoveEmptyEntries drops the empty piece after the last newline; the sort makes the
            // check independent of row order
            string[] strNames = Answer("-query", "DEVICE_MANAGER_SETTINGS.drivers.name").Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            System.Array.Sort(strNames);
            Assert.Equal(new string[] { "alpha", "beta" }, strNames);
        }

        [Fact]
        public void VpdWritesTheRegistryAndNamesLaterScans()
        {
            Assert.EndsWith("Writing VPD to the registry... OK\nDone.\n", Run("-vpd"));
            // The value written by -vpd is read back from the same registry store that IA.exe used
            Assert.Equal(strUUID + "\n", CSharp(@"Console.WriteLine(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@""SOFTWARE\IA\VPD"").GetValue(""UUID""));"));
            Run("-silent");
            // Later scans name their file from the vendor, model and serial joined by '_',
            // followed by a suffix
            Assert.Single(Directory.GetFiles(Caller, "Acme_Model 7_SN123_??????????????.xml"));
        }
    }
}
