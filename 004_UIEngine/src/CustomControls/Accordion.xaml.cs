/*
 * A user control that loads its XAML layout and keeps the Configuration it was given for the rest
 * of its lifetime.
 */
using System.Windows;
using System.Windows.Controls;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for Accordion.xaml
    /// </summary>
    public partial class Accordion : UserControl
    {

        protected readonly Configuration configuration;
        public Accordion(Configuration config)
        {
            InitializeComponent();
            configuration = config;
        }
    }
}
