using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Windows.Media;
using UI_Engine.SchemaV1;
using System.Windows;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    // HeaderGrid is needed for right click handling
    // because existing views do not have Header MouseClick events defined.
    public class HeaderGrid : Grid
    {
        internal View viewNode { get; set; }
        internal Node nodeElement { get; set; }
        internal UI_Engine.SchemaV1.Page pageNode { get; set; }
        /// <summary>
        /// A transparent brush, unlike a null background, makes the empty area of the grid
        /// hit-testable, so right clicks anywhere on it reach the menu.
        /// </summary>
        public HeaderGrid()
        {
            // Grid is supposed to be transparent since its only used for right click event 
            // in order to show a menu,hence its background should not be set to White.
            this.Background = Brushes.Transparent;
        }
    }
}
