/*
 * Takes the example collector through registration, scanning, unregistration and deletion using
 * its manifest sample.ccd. It checks metadata.xml, level.xml and the Custom folder after each
 * step. Each test starts from a freshly copied DLL and manifest. Malformed manifests are shown to
 * be refused with a specific error and to leave the metadata unchanged.
 */
using System;
using System.IO;
using Xunit;

namespace IA.Tests
{
    public class CustomCollectorTests : IARun
    {
        private readonly string strCustom;

        public CustomCollectorTests()
        {
            // The built DLL is taken from the example's bin folder for the current Configuration
            // and net48, and copied beside the program. The manifest goes into Caller, where the
            // relative name "sample.ccd" is given to -register.
            string strSample = Path.Combine(Root, "example", "SampleCollector");
            File.Copy(Path.Combine(strSample, "bin", Configuration, "net48", "SampleCollector.dll"), Path.Combine(IADir, "SampleCollector.dll"), true);
            File.Copy(Path.Combine(strSample, "sample.ccd"), Path.Combine(Caller, "sample.ccd"));
            // This is the folder that -register fills with the DLL and that -delete removes.
            strCustom = Path.Combine(IADir, "Custom", "SampleCollector");
        }

        private bool Registered()
        {
            // Registration counts as present while either file still holds the quoted ID "Sample",
            // so a false result means both files were cleaned.
            return File.ReadAllText(Path.Combine(IADir, "metadata.xml")).Contains("\"Sample\"") || File.ReadAllText(Path.Combine(IADir, "level.xml")).Contains("\"Sample\"");
        }

        [Fact]
        public void ARegisteredCollectorIsListedAndScanned()
        {
            Assert.EndsWith("The collector is registered.\nDone.\n", Run("-register", "sample.ccd"));
            Assert.True(File.Exists(Path.Combine(strCustom, "SampleCollector.dll")));
            // The new section is listed last, after DEVICE_MANAGER_SETTINGS.
            Assert.EndsWith("DEVICE_MANAGER_SETTINGS\nSample\n", Run("-listsections"));

            Run("-section", "Sample");
            // The collector runs on this same machine, so its processor_count must equal this
            // process's Environment.ProcessorCount.
            Assert.Contains("<ITEM ID=\"processor_count\">" + Environment.ProcessorCount + "</ITEM>", ReadFile("section_result.xml"));
            Assert.Contains("Sample ................................. OK\n", Run("-filename", "all"));
            Assert.Contains("<SECTION ID=\"Sample\">", ReadFile("all.xml"));

            // Registering a second time adds nothing and reports the section as already present in
            // both files.
            Assert.EndsWith("The section is already in the metadata file.\nThe section is already in the level file.\n", Run("-register", "sample.ccd"));
        }

        [Fact]
        public void UnregisterKeepsTheFilesAndDeleteRemovesThem()
        {
            Run("-register", "sample.ccd");
            Assert.EndsWith("Unregister finished.\nDone.\n", Run("-unregister", "sample.ccd"));
            Assert.False(Registered());
            Assert.True(File.Exists(Path.Combine(strCustom, "SampleCollector.dll")));
            Run("-delete", "sample.ccd");
            Assert.False(Directory.Exists(strCustom));

            Run("-register", "sample.ccd");
            // -delete and -unregister given together both take effect: the entries are gone and so
            // is the folder.
            Run("-delete", "sample.ccd", "-unregister", "sample.ccd");
            Assert.False(Registered());
            Assert.False(Directory.Exists(strCustom));
        }

        [Fact]
        public void BadManifestsAreRefused()
        {
            // Each case breaks one manifest rule: no CCD_NAME, no FILE with ID 0, two FILEs with
            // ID 0, or a file name that climbs out of the folder.
            string[,] strCases = {
                { "<CCD_MANIFEST><FILES><FILE ID=\"0\">SampleCollector.dll</FILE></FILES></CCD_MANIFEST>", "Error: The manifest has no CCD_NAME.\n" },
                { "<CCD_MANIFEST><CCD_NAME>Bad</CCD_NAME><FILES><FILE ID=\"1\">SampleCollector.dll</FILE></FILES></CCD_MANIFEST>", "Error: The manifest has no FILE with ID 0.\n" },
                { "<CCD_MANIFEST><CCD_NAME>Bad</CCD_NAME><FILES><FILE ID=\"0\">a.dll</FILE><FILE ID=\"0\">b.dll</FILE></FILES></CCD_MANIFEST>", "Error: The manifest has more than one FILE with ID 0.\n" },
                { "<CCD_MANIFEST><CCD_NAME>Bad</CCD_NAME><FILES><FILE ID=\"0\">SampleCollector.dll</FILE><FILE ID=\"1\">../level.xml</FILE></FILES></CCD_MANIFEST>", "Error: Invalid file name: ../level.xml\n" },
            };
            for (int i = 0; i < strCases.GetLength(0); i++)
            {
                File.WriteAllText(Path.Combine(Caller, "bad.ccd"), strCases[i, 0]);
                Assert.EndsWith(strCases[i, 1], Run("-register", "bad.ccd"));
            }
            // None of the refused manifests left its name "Bad" in metadata.xml.
            Assert.DoesNotContain("Bad", File.ReadAllText(Path.Combine(IADir, "metadata.xml")));
        }
    }
}
