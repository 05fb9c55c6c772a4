/*
 * Lists the license agreements in the given collection. Accept marks every one accepted, sets the
 * matching settings flag for the two known products, saves the settings, and only then closes and
 * raises ApplySettings so the caller can go on.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Dxu.Code;
using Dxu.ExtendedView;
using Dxu.Model;
using Dxu.Utility;
using UI_Engine.UI;

namespace Dxu.View
{
    /// <summary>
    /// Shows the license agreements a device asks for. Accepting records them in the settings and
    /// raises ApplySettings.
    /// </summary>
    public partial class EULAView : DxuPopup
    {
        public event EventHandler ApplySettings;

        private readonly ObservableCollection<EULASetting> eulaSettings;

        public EULAView(Views configView, ObservableCollection<EULASetting> eulaSettings)
        {
            InitializeComponent();
            this.eulaSettings = eulaSettings;
            EulaList.ItemsSource = eulaSettings;
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            foreach (var eula in eulaSettings)
            {
                eula.IsEulaAccepted = true;
                // Headers other than the two known names are only marked accepted in the
                // collection, with no settings flag.
                if (eula.Header == AppConsts.SureLock)
                {
                    SettingsManager.CurrentSettings.SURELOCK_EULA_ACCEPTED = true;
                }
                else if (eula.Header == AppConsts.SureFox)
                {
                    SettingsManager.CurrentSettings.SUREFOX_EULA_ACCEPTED = true;
                }
            }
            // The current settings object was changed in place, so it is what gets written.
            SettingsManager.Serialize(SettingsManager.CurrentSettings);
            Close();
            // Raised after Close, so handlers run with the dialog already gone.
            ApplySettings?.Invoke(this, EventArgs.Empty);
        }
    }
}
