using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Microsoft.Extensions.Options;

using System;

using Ixdalin.AMCIPConfig.Core.Extensions;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Class LazyOptions.
    /// Implements the <see cref="IOptions{TOptions}" />
    /// </summary>
    /// <seealso cref="IOptions{TOptions}" />
    internal sealed class LazyOptions : IOptions<AppOptions>
    {
        /// <summary>
        /// The repository
        /// </summary>
        private readonly IAppOptionRepository _repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyOptions"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <exception cref="System.ArgumentNullException">repository</exception>
        public LazyOptions(IAppOptionRepository repository)
        {
            // Nothing is read here; each access to Value reads the repository again.
            this._repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public AppOptions Value => this._repository.Get();
    }
}
