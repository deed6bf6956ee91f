/*
 * Tests the bootstrapper's command line parsing through the support helper CommandLine.Parse, then
 * reads the result from the shared static CmdLineOptions.ClOptions. Console output is redirected
 * into a StringWriter, so usage and error text can be checked with Assert.Contains. Each test gets
 * its own temporary folder, which serves as a real directory for --msisearchpath and holds the
 * response file. xUnit makes a new instance per test, so the constructor and Dispose bracket every
 * test.
 */
using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The command line as the program's start parses it (CmdLineOptions.ParseCommandLine).
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the real console back; without it, later tests and the runner
        /// would keep writing into this test's StringWriter.
        /// </summary>
        private readonly TextWriter m_Console = Console.Out;
        private readonly StringWriter m_Output = new StringWriter();
        /// <summary>
        /// The GUID in the name gives each test instance its own folder, so repeated or parallel
        /// runs do not collide.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "cmdline-" + Guid.NewGuid().ToString("N"));

        public CommandLineTests()
        {
            Directory.CreateDirectory(m_Folder);
            // Set after the folder exists; from here on, everything Parse prints lands in
            // m_Output.
            Console.SetOut(m_Output);
        }

        public void Dispose()
        {
            Console.SetOut(m_Console);
            // PreMsiErrorLevel_3 is a static, so it is reset here to keep a level left by one
            // test's parse from carrying into the next test.
            ErrorState.PreMsiErrorLevel_3 = 0;
            // The delete is recursive because ResponseFileAddsItsOptions leaves a file in the
            // folder.
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void InstallLineSetsCommandSearchPathAndProperty()
        {
            // The property is split at its first '=' only: "A=b=c" gives the name A and the value
            // "b=c".
            Assert.True(CommandLine.Parse("--install", "--msisearchpath", m_Folder, "--property", "A=b=c"));

            Assert.True(CmdLineOptions.ClOptions.Install);
            // The search path comes back with a directory separator appended to the given folder.
            Assert.Equal(m_Folder + Path.DirectorySeparatorChar, CmdLineOptions.ClOptions.MsiSearchPath);
            Assert.Equal("b=c", CmdLineOptions.ClOptions.Properties["A"]);
        }

        [Fact]
        public void HelpPrintsTheUsageAndStops()
        {
            // Help makes Parse return false: the usage is printed and the run is not meant to go
            // on.
            Assert.False(CommandLine.Parse("-?"));

            Assert.True(CmdLineOptions.ClOptions.Help);
            Assert.Contains("--msisearchpath", m_Output.ToString());
            Assert.Contains("@filename", m_Output.ToString());
        }

        [Fact]
        public void ResponseFileAddsItsOptions()
        {
            string file = Path.Combine(m_Folder, "CommandLine.txt");
            // The response file mixes both option styles across CRLF lines; quoted values keep
            // their blanks, and the asserts expect the quotes to be dropped.
            File.WriteAllText(file, "--install\r\n--msisearchpath \"" + m_Folder + "\"\r\n/p:NAME=\"two words\"\r\n--comment \"a note\"\r\n");

            Assert.True(CommandLine.Parse("@" + file));

            Assert.True(CmdLineOptions.ClOptions.Install);
            Assert.Equal("two words", CmdLineOptions.ClOptions.Properties["NAME"]);
            Assert.Equal("a note", CmdLineOptions.ClOptions.Comments[0]);
        }

        [Fact]
        public void WindowsStyleValueWithBlanksIsQuotedBeforeParsing()
        {
            // The value holds a blank inside a single argument; the whole path must survive, not
            // only "C:\Program".
            Assert.True(CommandLine.Parse("/i", "/p:TARGET=C:\\Program Files\\x"));

            Assert.Equal("C:\\Program Files\\x", CmdLineOptions.ClOptions.Properties["TARGET"]);
        }

        [Fact]
        public void RepairCodeGetsItsBraces()
        {
            // A product code given without braces is stored with braces added.
            Assert.True(CommandLine.Parse("--repair", "5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10"));

            Assert.Equal("{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10}", CmdLineOptions.ClOptions.Repair);
        }

        /// <summary>
        /// Each row pairs a fragment of the expected message with an argument list that must be
        /// refused: missing or conflicting options, a bad GUID, an unknown instance letter or an
        /// unknown option.
        /// </summary>
        [Theory]
        [InlineData("The --nogui option must be used with --load option", "--install", "--nogui")]
        [InlineData("You must specify a command", "--nogui")]
        [InlineData("may not be used together", "--install", "--save", "x.ini", "--nogui")]
        [InlineData("Invalid GUID in command line", "--repair", "nonsense")]
        [InlineData("The option --property may not be used together with --uninstall.", "--uninstall", "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10}", "-p", "A=b")]
        [InlineData("doesn't make any sense", "--feature", "{3B8D2F4E-9A1C-4E67-8B25-D4C7E1F9A2B3}")]
        [InlineData("--deletefolder can only be used together with --uninstall and --nogui", "--uninstall", "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10}", "--deletefolder")]
        [InlineData("--configonly option must be used with --install and --save", "--install", "--configonly")]
        [InlineData("must be one of", "--install", "--instance", "G")]
        [InlineData("--noreboot option must be used with --nogui", "--install", "--noreboot")]
        [InlineData("--all option can only be used together with the --install option", "--all", "--modify", "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10}")]
        [InlineData("Unknown option", "--install", "--bogus")]
        public void MistakesAreRefusedWithTheirMessage(string message, params string[] args)
        {
            // params lets each InlineData row pass its remaining values straight to Parse as
            // separate arguments.
            Assert.False(CommandLine.Parse(args));

            Assert.Contains(message, m_Output.ToString());
        }
    }
}
