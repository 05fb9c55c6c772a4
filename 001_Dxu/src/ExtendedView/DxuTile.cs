using System.Windows.Media;
using DevExpress.Xpf.LayoutControl;
using Dxu.Utility;

namespace Dxu.ExtendedView
{
    /// <summary>
    /// A tile in the app's colour and font size.
    /// </summary>
    public class DxuTile : Tile
    {
        public DxuTile()
        {
            Background = new SolidColorBrush(AppConsts.blueTileColor);
            FontSize = 15;
        }
    }
}
