/*
 * Defines the tab control that holds View tabs and handles change tracking across all of them. The
 * constructor makes sure the shared configuration has a context menu, which View headers later
 * use. IsRevised, ResetValue and UndoChanges go through the tabs in order and call each one that
 * is ITrackable, skipping the rest. Reset also sets a static flag in ChangeHistory during the
 * loop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UI_Engine.UI;
using UI_Engine.SchemaV1;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    public abstract class Views : TabControl, ITrackable
    {
        public readonly Configuration config;

        public Views(Configuration configuration)
        {
            config = configuration;
            // The menu is created only once per configuration, so every tab control built on it
            // shares one DxuContextMenu.
            if (configuration.ContextMenu == null)
            {
                configuration.ContextMenu = new DxuContextMenu();
            }
            
            this.VerticalAlignment = VerticalAlignment.Stretch;
            // The control itself has no menu; menus are attached to each tab's header grid.
            this.ContextMenu = null;
            this.Margin = new Thickness(AppConsts.GROUP_MARGIN);
            this.Padding = new Thickness(AppConsts.GROUP_PADDING);
        }
        /**
         * After the template is applied, the current default Foreground color is stored
         * in AppConsts so to keep the default visibility of the selected tab header.
         */
        public override void OnApplyTemplate()
        {            
            base.OnApplyTemplate();
            // The 'as' cast stores null if the foreground is not a SolidColorBrush, and each
            // instance overwrites the shared value.
            AppConsts.THEME_UNMODIFIED_COLOR = Foreground as SolidColorBrush;
        }

        #region Checking for revision 
        /**
         * Standard function used for checking inner changes.
         */
        public bool IsRevised
        {

            get
            {
                // With no tabs, the result is false.
                if (Items != null && Items.Count > 0)
                {
                    foreach (var view in Items)
                    {
                        ITrackable viewTrackable = view as ITrackable;
                        // The search stops at the first revised tab; items that are not ITrackable
                        // never count as revised.
                        if (viewTrackable != null && viewTrackable.IsRevised)
                            return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region Reset State
        /**
         * Standard function reseting interface.
         */
        public void ResetValue()
        {
            // With no tabs, the isReset flag is not touched.
            if (Items != null && Items.Count > 0)
            {
                // Disabling changes saving.
                ChangeHistory.isReset = true;
                foreach (var view in Items)
                {
                    ITrackable viewTrackable = view as ITrackable;
                    if (viewTrackable != null)
                    {
                        viewTrackable.ResetValue();                        
                    }      
                }

                // Restoring changes saving.
                ChangeHistory.isReset = false;
            }

        }
        #endregion

        #region Undo
        /**
         * Standard function undoing changes.
         */
        public void UndoChanges()
        {
            // Undo is not wrapped by the isReset flag, so changes it causes are recorded as usual.
            if (Items != null && Items.Count > 0)
            {
                foreach (var view in Items)
                {
                    ITrackable viewTrackable = view as ITrackable;
                    if(viewTrackable != null)
                    {
                        viewTrackable.UndoChanges();
                    }      
                }
            }

        }
        #endregion
    }
}
