/*
 * Drives the main window and its about, help and options dialogs through the program's console
 * view, feeding typed lines and checking the text it prints. Each test builds its own TestProgram,
 * so the devices file, data folder and output start fresh.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.AMCIPConfig.Views;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The start: the main window and the about, help and options dialogs, typed at the console
    /// view of the program as <c>Program</c> joins it.
    /// </summary>
    public sealed class StartTests
    {
        /// <summary>
        /// The lines are queued before ShowAsync because the view reads them while it runs; once
        /// the queue is empty ScriptedInput returns null, which ends the input.
        /// </summary>
        private static async Task<string> TypeAsync(TestProgram program, params string[] lines)
        {
            program.Input.Add(lines);
            await program.Resolve<ConsoleView>().ShowAsync(program.Resolve<IMainWindowViewModel>());
            // The output holds everything written since the program was built, not only this
            // call's text.
            return program.Output;
        }

        [Fact]
        public async Task Start_ShowsTheMainWindow()
        {
            using var program = new TestProgram();

            // The closed line is expected even though no close was typed, since the input ends
            // right after show.
            var output = await TypeAsync(program, "show");

            Assert.Contains("== MainWindowViewModel ==", output);
            Assert.Contains("StatusLine = ", output);
            Assert.Contains("AboutCommand [enabled]", output);
            Assert.Contains("OptionsCommand [enabled]", output);
            Assert.Contains("== MainWindowViewModel closed ==", output);
        }

        [Fact]
        public async Task AboutBox_ShowsTheProgramVersion()
        {
            using var program = new TestProgram();

            var output = await TypeAsync(program, "run AboutCommand", "close");

            // The pattern needs at least a major and a minor number after the product name, so any
            // build number passes.
            Assert.Matches(@"VersionText = AMC IP Config tool \[version \d+\.\d+", output);
            Assert.Contains("== AboutBoxViewModel closed ==", output);
        }

        [Fact]
        public async Task Help_ShowsTheHelpFile()
        {
            using var program = new TestProgram();

            var output = await TypeAsync(program, "run HelpCommand");

            // Help.txt is read from the test output folder, and its whole text must appear in the
            // output.
            Assert.Contains(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Help.txt")), output);
        }

        [Fact]
        public async Task Options_AreValidatedSavedAndShowTheLogFolder()
        {
            using var program = new TestProgram();

            // Three bad timeouts are tried in turn, each followed by a save: 0, 121, and a set
            // with no value, which leaves the field empty; then 7 with logging on is saved.
            var output = await TypeAsync(program, "run OptionsCommand",
                "set Options.DiscoveryTimeout 0", "run SaveCommand",
                "set Options.DiscoveryTimeout 121", "run SaveCommand",
                "set Options.DiscoveryTimeout", "run SaveCommand",
                "run OpenLogFolder",
                "set Options.DiscoveryTimeout 7", "set Options.AmcLoggingEnabled true", "run SaveCommand");

            // Joining the value, a line break and the message ties each error message to the value
            // that caused it.
            Assert.Contains("Options.DiscoveryTimeout = 0" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Timeout_TooShort, output);
            Assert.Contains("Options.DiscoveryTimeout = 121" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Timeout_TooLong, output);
            Assert.Contains("Options.DiscoveryTimeout = " + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Timeout_EmptyString, output);
            // Splitting on the refusal text gives one more piece than there are refusals, so
            // exactly three means each invalid save was refused and the valid one was not.
            Assert.Equal(3, output.Split("refused: SaveCommand is disabled").Length - 1);
            // The devices file sits in the temporary folder that TestProgram also sets as
            // XDG_DATA_HOME, so the log folder is expected at AMCIPConfig/Logs under it.
            Assert.Contains("Log folder: " + Path.Combine(Path.GetDirectoryName(program.DevicesFile), "AMCIPConfig", "Logs"), output);
            Assert.Contains("== OptionsViewModel closed ==", output);
            // Reading the options back through the repository checks that the last save reached
            // it, not just the dialog.
            var options = program.Resolve<IAppOptionRepository>().Get();
            Assert.Equal(7, options.DiscoveryTimeout);
            Assert.True(options.AmcLoggingEnabled);
        }
    }
}
