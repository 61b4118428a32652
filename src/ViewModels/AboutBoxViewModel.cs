/*
 * Backs the about dialog. It formats the assembly file version into a localized resource string
 * once, at construction, and exposes it alongside the injected close command. On teardown it
 * disposes that command if it is disposable.
 */
using System;
using System.Windows.Input;
using Ixdalin.AMCIPConfig.Contracts;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class AboutBoxViewModel : ViewModel, IAboutBoxViewModel
    {
        #region Construction

        public AboutBoxViewModel(ICloseCommand closeCommand)
        {
            CloseCommand = closeCommand ?? throw new ArgumentNullException(nameof(closeCommand));
            // The resource string supplies the wording and the version fills its placeholder. The
            // property is get-only, so the text is fixed for the view model's lifetime.
            VersionText = string.Format(Properties.Resources.AboutBox_ProgramVersion, ThisAssembly.AssemblyFileVersion);
        }

        #endregion Construction

        #region Properties

        public string VersionText { get; }
        public ICommand CloseCommand { get; }

        #endregion Properties

        public override void Dispose()
        {
            foreach (object prop in new object[] { CloseCommand })
            {
                if (prop is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
