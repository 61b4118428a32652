namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// An extension that the main window offers as a button and shows as a dialog.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>Gets the button title.</summary>
        string Name { get; }

        /// <summary>Gets the button icon.</summary>
        object Icon { get; }

        /// <summary>Gets the button tool tip.</summary>
        string ToolTip { get; }

        /// <summary>
        /// Creates the view model of the plugin's dialog for the selected devices.
        /// </summary>
        object CreateViewModel(PluginViewModelContext context);
    }
}
