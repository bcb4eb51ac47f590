/*
 * Checks what the program prints for bad or conflicting command lines against the text of
 * ParameterList.txt. Some cases expect the whole file and others one option's block, sometimes
 * after a message.
 */
using System.IO;
using Xunit;

namespace IA.Tests
{
    public class CommandLineTests : IARun
    {
        private string Help()
        {
            // Line ends are made "\n" so the help text compares with output that the tests expect
            // in "\n" form.
            return File.ReadAllText(Path.Combine(IADir, "ParameterList.txt")).Replace("\r\n", "\n");
        }

        private string HelpBlock(string strOption)
        {
            string strHelp = Help();
            // Takes text from the line that starts with the option up to and including the newline
            // before the next line that starts with '-'. For "x\n-level N\n  text\n-filename" this
            // gives "-level N\n  text\n". The option must be followed by another such line.
            int intStart = strHelp.IndexOf("\n" + strOption) + 1;
            int intEnd = strHelp.IndexOf("\n-", intStart);
            return strHelp.Substring(intStart, intEnd - intStart + 1);
        }

        [Fact]
        public void UnknownOptionPrintsTheWholeHelpFile()
        {
            Assert.Equal(Help(), Run("-foo"));
        }

        [Fact]
        public void BadLevelPrintsTheLevelHelp()
        {
            Assert.Equal(HelpBlock("-level"), Run("-level", "9"));
            Assert.Equal("The level must be a number.\n" + HelpBlock("-level"), Run("-level", "x"));
        }

        [Fact]
        public void RegisterWithoutNamePrintsMessageAndHelp()
        {
            Assert.Equal("No manifest file name was given.\n" + HelpBlock("-register"), Run("-register"));
        }

        [Fact]
        public void ConflictingCommandsPrintHelp()
        {
            Assert.Equal(Help(), Run("-level", "1", "-vpd"));
        }

        [Fact]
        public void AnEntryBeforeTheCommandIsSkipped()
        {
            // An unknown entry placed before a valid command doesn't stop the scan, and the output
            // file is still written in Caller as out.xml.
            Assert.Contains("Scan finished.", Run("-foo", "-level", "1", "-filename", "out"));
            Assert.True(File.Exists(Path.Combine(Caller, "out.xml")));
        }
    }
}
