// Stands in for the WPF views: one console view that binds any view model by reflection, as the
// WPF bindings do, and reads the user's actions as lines of text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Shows a view model on the console: its public properties, a collection's rows one a line,
    /// commands as enabled or disabled; reads <c>show</c>, <c>set &lt;path&gt; &lt;value&gt;</c>,
    /// <c>run &lt;path&gt;</c>, <c>select &lt;row&gt; …</c>, <c>close</c> and <c>quit</c>.
    /// </summary>
    public sealed class ConsoleView
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly List<View> _open = new List<View>();

        public ConsoleView(TextReader input, TextWriter output)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
            _output = output ?? throw new ArgumentNullException(nameof(output));
        }

        /// <summary>
        /// Shows the view model until it is closed or the input ends; first runs its
        /// <c>LoadedCommand</c>, if it has one, as a WPF view does when loaded.
        /// </summary>
        /// <param name="viewModel">The view model to bind.</param>
        public async Task ShowAsync(object viewModel)
        {
            var view = new View();
            var name = viewModel.GetType().Name;

            lock (_open)
            {
                _open.Add(view);
            }

            try
            {
                WriteLine($"== {name} ==");

                if (Property(viewModel, "LoadedCommand")?.GetValue(viewModel) is ICommand loaded)
                {
                    await RunAsync(loaded, "LoadedCommand").ConfigureAwait(false);
                }

                Print(viewModel, string.Empty, 0);

                string line;

                while (!view.Closed && (line = await ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    await HandleAsync(viewModel, view, line.Trim()).ConfigureAwait(false);
                }
            }
            finally
            {
                lock (_open)
                {
                    _open.Remove(view);
                }

                WriteLine($"== {name} closed ==");
            }
        }

        /// <summary>
        /// Closes the innermost open view.
        /// </summary>
        public void CloseInnermost()
        {
            lock (_open)
            {
                if (_open.Count > 0)
                {
                    _open[_open.Count - 1].Closed = true;
                }
            }
        }

        /// <summary>
        /// Reads one line of input on a thread of its own, as WPF takes input on its UI thread and
        /// not on a pool thread, so that background work goes on while the user types; null at
        /// the end of the input.
        /// </summary>
        public Task<string> ReadLineAsync()
        {
            return Task.Factory.StartNew(_input.ReadLine, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Writes one line of output.
        /// </summary>
        public void WriteLine(string text)
        {
            _output.WriteLine(text);
        }

        private async Task HandleAsync(object viewModel, View view, string line)
        {
            var words = line.Split(' ', 3);
            var path = words.Length > 1 ? words[1] : string.Empty;

            try
            {
                switch (words[0])
                {
                    case "":
                        break;
                    case "show":
                        Print(viewModel, string.Empty, 0);
                        break;
                    case "set":
                        Set(viewModel, path, words.Length > 2 ? words[2] : string.Empty);
                        break;
                    case "run":
                        await RunAsync(Value(viewModel, path) as ICommand ?? throw new ArgumentException($"{path} is no command"), path).ConfigureAwait(false);
                        break;
                    case "select":
                        Select(viewModel, line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(int.Parse));
                        break;
                    case "close":
                        view.Closed = true;
                        break;
                    case "quit":
                        lock (_open)
                        {
                            _open.ForEach(v => v.Closed = true);
                        }

                        break;
                    default:
                        WriteLine("commands: show | set <path> <value> | run <path> | select <row> ... | close | quit");
                        break;
                }
            }
            catch (Exception exception)
            {
                WriteLine($"error: {(exception as TargetInvocationException)?.InnerException?.Message ?? exception.Message}");
            }
        }

        private async Task RunAsync(ICommand command, string path)
        {
            if (!command.CanExecute(null))
            {
                WriteLine($"refused: {path} is disabled");
            }
            else if (command is IAsyncCommand asyncCommand)
            {
                await asyncCommand.ExecuteAsync(null).ConfigureAwait(false);
            }
            else
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// Converts the text to the property's type and sets it, then shows the property with its
        /// validation errors.
        /// </summary>
        private void Set(object viewModel, string path, string text)
        {
            var dot = path.LastIndexOf('.');
            var owner = dot < 0 ? viewModel : Value(viewModel, path.Substring(0, dot));
            var name = path.Substring(dot + 1);
            var property = Property(owner, name);

            if (property?.GetSetMethod() == null)
            {
                throw new ArgumentException($"{path} cannot be set");
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(owner, type == typeof(string) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text));
            WriteLine($"{path} = {property.GetValue(owner)}");
            PrintErrors(owner, name);
        }

        /// <summary>
        /// Fills <c>SelectedDevices</c> with the rows of <c>Devices</c> at the given indexes.
        /// </summary>
        private void Select(object viewModel, IEnumerable<int> rows)
        {
            var devices = ((IEnumerable)Value(viewModel, "Devices")).Cast<object>().ToList();
            var selected = (IList)Value(viewModel, "SelectedDevices");
            var chosen = rows.Select(i => devices[i]).ToList();

            selected.Clear();
            chosen.ForEach(row => selected.Add(row));
            WriteLine($"selected: {chosen.Count} row(s)");
        }

        private void Print(object owner, string prefix, int depth)
        {
            foreach (var property in owner.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                var path = prefix + property.Name;
                var value = Read(owner, property);

                switch (value)
                {
                    case ICommand command:
                        WriteLine($"{path} [{(command.CanExecute(null) ? "enabled" : "disabled")}]");
                        break;
                    case var _ when IsSimple(value):
                        WriteLine($"{path} = {value}");
                        PrintErrors(owner, property.Name);
                        break;
                    case IEnumerable rows:
                        var lines = rows.Cast<object>().Select((row, i) => $"  [{i}] {Row(row)}").ToList();
                        WriteLine($"{path}: {lines.Count} row(s)");
                        lines.ForEach(WriteLine);
                        break;
                    default:
                        if (depth < 2)
                        {
                            Print(value, path + ".", depth + 1);
                        }

                        break;
                }
            }
        }

        private void PrintErrors(object owner, string name)
        {
            if (owner is INotifyDataErrorInfo info)
            {
                foreach (var error in info.GetErrors(name) ?? Array.Empty<object>())
                {
                    WriteLine($"  ! {error}");
                }
            }
        }

        private static string Row(object row)
        {
            return IsSimple(row)
                ? $"{row}"
                : string.Join(", ", row.GetType().GetProperties()
                    .Where(p => p.GetIndexParameters().Length == 0)
                    .Select(p => (p.Name, Value: Read(row, p)))
                    .Where(p => IsSimple(p.Value))
                    .Select(p => $"{p.Name}={p.Value}"));
        }

        /// <summary>
        /// Values of the framework's types (and null) are shown as text; the program's own
        /// objects are shown by their properties.
        /// </summary>
        private static bool IsSimple(object value)
        {
            return value == null || value is string
                || (!(value is IEnumerable) && (value.GetType().IsPrimitive || value.GetType().IsEnum || (value.GetType().Namespace ?? string.Empty).StartsWith("System")));
        }

        private static object Read(object owner, PropertyInfo property)
        {
            try
            {
                return property.GetValue(owner);
            }
            catch (TargetInvocationException exception)
            {
                return $"({exception.InnerException?.Message})";
            }
        }

        private static PropertyInfo Property(object owner, string name)
        {
            return owner.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// Follows a path such as <c>Options.DiscoveryTimeout</c> or <c>Devices[0].Name</c>.
        /// </summary>
        private static object Value(object viewModel, string path)
        {
            var value = viewModel;

            foreach (var segment in path.Split('.'))
            {
                var bracket = segment.IndexOf('[');
                var name = bracket < 0 ? segment : segment.Substring(0, bracket);
                value = (Property(value, name) ?? throw new ArgumentException($"{path}: no property {name}")).GetValue(value);

                if (bracket >= 0)
                {
                    value = ((IEnumerable)value).Cast<object>().ElementAt(int.Parse(segment.Substring(bracket + 1).TrimEnd(']')));
                }
            }

            return value;
        }

        private sealed class View
        {
            public bool Closed { get; set; }
        }
    }
}
