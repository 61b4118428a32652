using Ixdalin.AMCIPConfig.Contracts;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>DTO helping to hold necessary data like command (bind the command to the execute button of mainwindow),
    /// plugin and button title </summary>
    public class PluginModel
    {
        readonly IPlugin _plugin;

        public PluginModel(ICommand cmd,
                    IPlugin plugin = null)
        {
            _plugin = plugin;
            Command = cmd;
            // Without a plugin, Icon is null and ToolTip is empty; IsLoaded tells a real plugin
            // from the placeholder button.
            Icon = plugin?.Icon;
            ToolTip = plugin?.ToolTip ?? string.Empty;
        }

        /// <summary>Common button title if no plugin is defined. Used for custom execute button to make working (with disabled state etc..)</summary>
        public string ButtonTitle => _plugin?.Name ?? "-";
        /// <summary>Used for execute and custom command</summary>
        public ICommand Command { get; }
        /// <summary>
        /// True only when a plugin was supplied; the placeholder command still runs without one.
        /// </summary>
        public bool IsLoaded => _plugin != null;
        /// <summary> Icon for plugin from external library </summary>
        public object Icon { get; }

        public string ToolTip { get; }
    }
}
