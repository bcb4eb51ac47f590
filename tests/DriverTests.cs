/*
 * Installs and uninstalls the tvthper service, checking its registry values through a C# snippet
 * and through the DEVICE_MANAGER_SETTINGS section.
 */
using Xunit;

namespace IA.Tests
{
    public class DriverTests : IARun
    {
        /// <summary>
        /// The snippet opens the service key. The text that follows it reads the key and prints,
        /// and that output is compared.
        /// </summary>
        private const string strReadService = @"var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@""SYSTEM\CurrentControlSet\Services\tvthper""); ";

        [Fact]
        public void InstallWritesTheServiceKey()
        {
            Assert.EndsWith("Done.\n", Run("-install"));
            Assert.Equal("1 1 1 System32\\drivers\\tvtdrv.sys\n", CSharp(strReadService + @"Console.WriteLine(k.GetValue(""Type"") + "" "" + k.GetValue(""Start"") + "" "" + k.GetValue(""ErrorControl"") + "" "" + k.GetValue(""ImagePath""));"));
            Run("-section", "DEVICE_MANAGER_SETTINGS");
            // The row order name, type, start, error_control, image_path follows
            // DeviceManagerSettings. The eight spaces come from each ITEM sitting four levels
            // below GATHERED_DATA in indented output.
            Assert.Contains("<ITEM ID=\"name\">tvthper</ITEM>\n        <ITEM ID=\"type\">1</ITEM>\n        <ITEM ID=\"start\">1</ITEM>\n        <ITEM ID=\"error_control\">1</ITEM>\n        <ITEM ID=\"image_path\">System32\\drivers\\tvtdrv.sys</ITEM>", ReadFile("section_result.xml"));
        }

        [Fact]
        public void UninstallDeletesTheServiceKeyOnce()
        {
            Run("-install");
            Assert.EndsWith("Done.\n", Run("-uninstall"));
            Assert.Equal("True\n", CSharp(strReadService + "Console.WriteLine(k == null);"));
            // The key is already gone, so the second uninstall prints the missing-subkey error and
            // never reaches "Done.".
            string strOutput = Run("-uninstall");
            Assert.Contains("subkey does not exist", strOutput);
            Assert.DoesNotContain("Done.", strOutput);
        }
    }
}
