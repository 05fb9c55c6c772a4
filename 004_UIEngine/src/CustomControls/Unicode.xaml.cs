using System.Windows.Controls;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Text box with a picker of special characters beside it.
    /// </summary>
    public partial class Unicode : UserControl
    {
        public Unicode()
        {
            InitializeComponent();
        }
    }
}
