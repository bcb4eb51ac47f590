/*
 * Tests scanning and listing: each test runs IA.exe in its own copied folder and checks the
 * printed lines and the snapshot XML that the run leaves in the caller's folder. Sections reduces
 * a snapshot to its section IDs in document order, so each check covers both which sections were
 * written and their order. With no arguments both sections are scanned, while -level 3 and -level
 * 1 each keep only one.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace IA.Tests
{
    public class ScanTests : IARun
    {
        /// <summary>
        /// The section IDs of a snapshot file in the caller's folder, joined by ','
        /// </summary>
        private string Sections(string strName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Caller, strName));
            string strIds = "";
            // Only SECTION elements directly under the GATHERED_DATA root are counted; a file with
            // none gives ""
            foreach (XmlElement section in doc.SelectNodes("GATHERED_DATA/SECTION"))
            {
                strIds += (strIds.Length > 0 ? "," : "") + section.GetAttribute("ID");
            }
            return strIds;
        }

        [Fact]
        public void NoArgumentsScansLevel5IntoTheVpdNamedFile()
        {
            string strOutput = Run();
            Assert.Contains("system_summary ......................... OK\n", strOutput);
            Assert.Contains("DEVICE_MANAGER_SETTINGS ................ OK\n", strOutput);
            // No firmware values are set in this class's constructor, so the file name starts with
            // three empty fields joined by '_'
            string[] strFiles = Directory.GetFiles(Caller, "___*.xml");
            Assert.Single(strFiles);
            Assert.Equal("system_summary,DEVICE_MANAGER_SETTINGS", Sections(Path.GetFileName(strFiles[0])));

            File.Delete(strFiles[0]);
            // -silent prints nothing at all, yet it still writes a new snapshot
            Assert.Equal("", Run("-silent"));
            Assert.Single(Directory.GetFiles(Caller, "___*.xml"));
        }

        [Fact]
        public void FilenameAndLevelChooseFileAndSections()
        {
            Run("-filename", "out");
            Assert.Equal("system_summary,DEVICE_MANAGER_SETTINGS", Sections("out.xml"));

            // A rooted -filename is used as given, outside the caller's folder, and still gets
            // ".xml" added
            string strRooted = Path.Combine(Dir, "rooted");
            Run("-level", "3", "-filename", strRooted);
            Assert.Equal("DEVICE_MANAGER_SETTINGS", Sections(strRooted + ".xml"));
        }

        [Fact]
        public void SectionsAreScannedByNameAndAFailureIsLeftOut()
        {
            // Without -filename the snapshot is written to section_result.xml
            string strOutput = Run("-section", "nosuch,device_manager,system_summary.system_summary");
            Assert.Contains("nosuch ................................. FAILED\n", strOutput);
            // Sections come out in the order they were requested rather than in level order, and
            // the failed nosuch section is left out
            Assert.Equal("DEVICE_MANAGER_SETTINGS,system_summary", Sections("section_result.xml"));

            Run("-probes", "system_summary", "-filename", "probed");
            // -probes accepts section names the same way -section does
            Assert.Equal("system_summary", Sections("probed.xml"));
        }

        [Fact]
        public void ACollectorThatCannotBeCreatedFailsAndTheRestAreKept()
        {
            string strMeta = Path.Combine(IADir, "metadata.xml");
            // Adds a section whose collector class cannot be created; metadata.xml is this run's
            // own copy, so other tests keep the original file
            File.WriteAllText(strMeta, File.ReadAllText(strMeta).Replace("</META>", "<SECTION ID=\"broken\" CLTNAME=\"NoSuchCollector\" CLTTYPE=\"1\"/></META>"));
            string strOutput = Run("-section", "broken,system_summary");
            Assert.Contains("broken ................................. FAILED\n", strOutput);
            Assert.Contains("system_summary ......................... OK\n", strOutput);
            Assert.Equal("system_summary", Sections("section_result.xml"));
        }

        [Fact]
        public void ListingsShowTheSectionsAndTablesOfALevel()
        {
            string strCopyright = File.ReadAllText(Path.Combine(IADir, "Copyright.txt")) + "\n";
            Assert.Equal(strCopyright + "system_summary\nDEVICE_MANAGER_SETTINGS\n", Run("-listsections"));
            Assert.Equal(strCopyright + "DEVICE_MANAGER_SETTINGS\n", Run("-level", "3", "-listsections"));
            // Tables are printed under their section, indented by four spaces
            Assert.Equal(strCopyright + "system_summary\n    system_summary\nDEVICE_MANAGER_SETTINGS\n    drivers\n", Run("-listtables"));
            Assert.Equal(strCopyright + "system_summary\n    system_summary\n", Run("-level", "1", "-listtables"));
        }

        [Fact]
        public void TheSnapshotHoldsTheFirmwareValues()
        {
            // This class does not set firmware values in its constructor, so this test sets them
            // itself before scanning
            Bios("Acme", "Model 7", "SN123", "0f8fad5b-d9cb-469f-a165-70867728950e");
            Run("-section", "system_summary");
            string strData = ReadFile("section_result.xml");
            Assert.Contains("<ITEM ID=\"system_vendor\">Acme</ITEM>", strData);
            Assert.Contains("<ITEM ID=\"system_model\">Model 7</ITEM>", strData);
            Assert.Contains("<ITEM ID=\"system_serial_number\">SN123</ITEM>", strData);
            Assert.Contains("<ITEM ID=\"UUID\">0f8fad5b-d9cb-469f-a165-70867728950e</ITEM>", strData);
        }
    }
}
