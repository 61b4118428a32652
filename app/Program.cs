using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.AMCIPConfig.Views;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// The start of the program: joins the core, the shell services and the console views.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shows the main window on the console until the input ends or the user types <c>quit</c>.
        /// </summary>
        public static async Task Main()
        {
            using (var container = BuildContainer(Console.In, Console.Out))
            {
                var viewModel = container.Resolve<IMainWindowViewModel>();
                await container.Resolve<ConsoleView>().ShowAsync(viewModel).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the program's container; its console views read from <paramref name="input"/> and
        /// write to <paramref name="output"/>.
        /// </summary>
        public static IContainer BuildContainer(TextReader input, TextWriter output)
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AMCIPConfig");
            var logFolder = Path.Combine(dataFolder, "Logs");
            var builder = new ContainerBuilder();

            // The log folder exists from the start, so the one the options dialog names is there.
            Directory.CreateDirectory(logFolder);

            builder.RegisterAssemblyModules(typeof(IMainWindowViewModel).Assembly);

            builder
                .RegisterInstance(LoggerFactory.Create(b => b.AddFile(Path.Combine(logFolder, "AMCIPConfig-{Date}.log"))))
                .As<ILoggerFactory>();

            builder
                .RegisterGeneric(typeof(Logger<>))
                .As(typeof(ILogger<>));

            // Shell services.
            builder
                .RegisterType<CommandFactory>()
                .AsImplementedInterfaces();

            builder
                .Register(_ => new AppOptionRepository(Path.Combine(dataFolder, "options.json")))
                .As<IAppOptionRepository>();

            builder
                .RegisterType<FileAbstraction>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ResourceAccessService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<AmcLogger>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ErrorHandler>()
                .AsImplementedInterfaces();

            // Console stand-ins for the WPF views.
            builder
                .RegisterInstance(new ConsoleView(input, output));

            builder
                .RegisterType<DialogService>()
                .AsImplementedInterfaces()
                .WithParameter("logFolder", logFolder)
                .SingleInstance();

            builder
                .RegisterType<WpfContext>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<CommandManager>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ClipboardService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<CloseCommand>()
                .AsImplementedInterfaces();

            // Plugins: every IPlugin in the dlls of the plugins folder beside the program.
            var pluginFolder = Path.Combine(AppContext.BaseDirectory, "plugins");

            if (Directory.Exists(pluginFolder))
            {
                builder
                    .RegisterAssemblyTypes(Directory.GetFiles(pluginFolder, "*.dll").Select(Assembly.LoadFrom).ToArray())
                    .AssignableTo<IPlugin>()
                    .As<IPlugin>();
            }

            return builder.Build();
        }
    }
}
