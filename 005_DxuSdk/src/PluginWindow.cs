using System.Windows;

namespace DXU_SDK
{
    /// <summary>
    /// Base window of a DXU plug-in. The host finds plug-in types by IsSubclassOf, creates them
    /// with the parameterless constructor, and shows Title and Icon on the plug-in's tile.
    /// </summary>
    public class PluginWindow : Window
    {
        /// <summary>
        /// False: the tile is offered only while a device is connected.
        /// </summary>
        public virtual bool CanWorkOffline
        {
            get { return false; }
        }
    }
}
