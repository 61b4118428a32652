using System;
using System.IO;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Newtonsoft.Json;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// Keeps the options as JSON in one file; <see cref="Get"/> reads the file afresh each time and
    /// gives the defaults while there is none.
    /// </summary>
    internal sealed class AppOptionRepository : IAppOptionRepository
    {
        private readonly string _file;

        public AppOptionRepository(string file)
        {
            _file = file ?? throw new ArgumentNullException(nameof(file));
        }

        public AppOptions Get()
        {
            return File.Exists(_file)
                ? JsonConvert.DeserializeObject<AppOptions>(File.ReadAllText(_file))
                : new AppOptions();
        }

        public async Task UpdateAsync(AppOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            await File.WriteAllTextAsync(_file, JsonConvert.SerializeObject(options, Formatting.Indented)).ConfigureAwait(false);
        }
    }
}
