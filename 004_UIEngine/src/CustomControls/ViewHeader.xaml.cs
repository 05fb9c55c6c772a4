/*
 * A tab header control from XAML whose comment icon is shown or hidden on request. Page calls
 * these methods when its note changes.
 */
using UI_Engine.UI;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for ViewHeader.xaml
    /// </summary>
    public partial class ViewHeader 
    {
        public ViewHeader()
        {
            InitializeComponent();
        }

        public void ShowComment()
        {
            this.CommentIcon.Visibility = System.Windows.Visibility.Visible;
        }

        public void HideComment()
        {
            // Collapsed removes the icon from the layout rather than leaving an empty gap.
            this.CommentIcon.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
