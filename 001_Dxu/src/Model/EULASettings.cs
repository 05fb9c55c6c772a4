/*
 * Serializable list of EULA settings, written as repeated EulaSetting elements; the constructor
 * starts it empty rather than null.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Dxu.Model
{
    [XmlType("EulaSettings")]
    public class EULASettings
    {
        [XmlElement("EulaSetting")]
        public ObservableCollection<EULASetting> EULASetting { get; set; }

        public EULASettings()
        {
            this.EULASetting = new ObservableCollection<EULASetting>();
        }

    }
}
