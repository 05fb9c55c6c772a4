using System;
using System.Windows.Controls;
using System.Windows.Media;
using Dxu.ExtendedView;
using Dxu.Utility;
using DXU_SDK;
using log4net;

namespace Dxu.View
{
    /// <summary>
    /// A plugin's tile: its title and icon. A click opens a new instance of the plugin as a dialog.
    /// </summary>
    public class PluginTile : DxuTile
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PluginTile));

        private readonly Type pluginType;

        public PluginTile(PluginWindow plugin)
        {
            pluginType = plugin.GetType();
            Header = plugin.Title;
            Content = new Image() { Source = plugin.Icon, Stretch = Stretch.Uniform, Height = 60 };
            Click += PluginTile_Click;
        }

        private void PluginTile_Click(object sender, EventArgs e)
        {
            try
            {
                var window = (PluginWindow)Activator.CreateInstance(pluginType);
                window.Owner = WpfUtility.MainWindow;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
