using System.ComponentModel;

namespace Dxu.View
{
    /// <summary>
    /// A view that the main window asks before it closes; setting Cancel keeps it open.
    /// </summary>
    public interface ICloseAware
    {
        void MainWindow_Closing(object sender, CancelEventArgs e);
    }
}
