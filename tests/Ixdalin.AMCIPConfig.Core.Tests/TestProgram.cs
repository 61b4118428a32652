using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The program as <c>Program.BuildContainer</c> joins it, on a temporary copy of the sample
    /// devices file and a temporary data folder, with scripted console input.
    /// </summary>
    internal sealed class TestProgram : IDisposable
    {
        private readonly string _folder;
        private readonly StringWriter _text = new StringWriter();
        private readonly TextWriter _output;

        public TestProgram()
        {
            _folder = Path.Combine(Path.GetTempPath(), "amcipconfig-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            DevicesFile = Path.Combine(_folder, "devices.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "devices.json"), DevicesFile);
            Environment.SetEnvironmentVariable("AMC_DEVICES_FILE", DevicesFile);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
            _output = TextWriter.Synchronized(_text);
            Container = Program.BuildContainer(Input, _output);
        }

        public IContainer Container { get; }

        public ScriptedInput Input { get; } = new ScriptedInput();

        /// <summary>
        /// Gets the console output so far.
        /// </summary>
        public string Output
        {
            get
            {
                // The synchronized writer locks itself for each write.
                lock (_output)
                {
                    return _text.ToString();
                }
            }
        }

        public string DevicesFile { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Runs the command, awaiting it when it is async.
        /// </summary>
        public static Task RunAsync(ICommand command, object parameter = null)
        {
            if (command is IAsyncCommand asyncCommand)
            {
                return asyncCommand.ExecuteAsync(parameter);
            }

            command.Execute(parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Polls the condition for up to 10 s, then fails.
        /// </summary>
        public static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 500; i++)
            {
                if (condition())
                {
                    return;
                }

                await Task.Delay(20);
            }

            Assert.Fail("The condition was not met within 10 s.");
        }

        public void Dispose()
        {
            Container.Dispose();
            Environment.SetEnvironmentVariable("AMC_DEVICES_FILE", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// Console input from queued lines; an empty queue reads as the end of the input.
    /// </summary>
    internal sealed class ScriptedInput : TextReader
    {
        private readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();

        public void Add(params string[] lines) => Array.ForEach(lines, _lines.Enqueue);

        public override string ReadLine() => _lines.TryDequeue(out var line) ? line : null;

        public override Task<string> ReadLineAsync() => Task.FromResult(ReadLine());
    }
}
