using Dxu.ExtendedView;
using UI_Engine;

namespace Dxu.View
{
    /// <summary>
    /// Reports an applied configuration, with the messages of the device's reply when there is one.
    /// </summary>
    public partial class ApplySuccessWindow : DxuPopup
    {
        public ApplySuccessWindow(string result)
        {
            InitializeComponent();
            if (result != null)
            {
                Messages.Text = UIEngine.GetErrorString(result);
            }
        }
    }
}
