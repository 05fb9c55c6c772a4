using System;
using System.IO;

namespace Dxu.Code
{
    /// <summary>
    /// The folders DXU works in, as rooted paths. Their users create them when they are missing.
    /// </summary>
    public static class DxuConsts
    {
        /// <summary>
        /// Settings, password cache, log4net.xml and default.log, under the user's application data.
        /// </summary>
        public static readonly string DXU_SETTINGS_DIRECTORY = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velrara", "DXU");

        /// <summary>
        /// Plug-in assemblies, in the folder "Plugins" beside DXU.exe.
        /// </summary>
        public static readonly string DXU_PLUGIN_DIRECTORY = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
    }
}
