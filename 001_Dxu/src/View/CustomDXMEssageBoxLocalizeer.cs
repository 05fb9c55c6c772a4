/*
 * Supplies the DevExpress message box button captions from the application's resources, and the
 * library's own text for any other string id.
 */
using System.Globalization;
using System.Threading;
using DevExpress.Xpf.Core;
using Dxu.Properties;

namespace Dxu.View
{
    /// <summary>
    /// The message box button texts, from the app's resources in the UI culture current when it was made.
    /// </summary>
    public class CustomDXMEssageBoxLocalizeer : DXMessageBoxLocalizer
    {
        /// <summary>
        /// Captured once at construction, so a later culture change needs a new instance, as
        /// PopulateStringTableForLocalization makes.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

        public override string GetLocalizedString(DXMessageBoxStringId id)
        {
            switch (id)
            {
                case DXMessageBoxStringId.Ok:
                    return Resources.ResourceManager.GetString("ok", culture);
                case DXMessageBoxStringId.Cancel:
                    return Resources.ResourceManager.GetString("Cancel", culture);
                case DXMessageBoxStringId.Yes:
                    return Resources.ResourceManager.GetString("Yes", culture);
                case DXMessageBoxStringId.No:
                    return Resources.ResourceManager.GetString("No", culture);
                default:
                    // Ids other than these four keep the library default.
                    return base.GetLocalizedString(id);
            }
        }
    }
}
