using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Dxu.Model
{
    [XmlType("EULASetting")]
    public class EULASetting
    {
        [XmlIgnore]
        private string content;

        /// <summary>
        /// Not serialized; it is derived whenever PackageName is set.
        /// </summary>
        [XmlIgnore]
        public string Header { get; set; }

        [XmlElement("IsEulaAccepted")]
        public bool IsEulaAccepted { get; set; }

        [XmlElement("Content")]
        public  String Content 
        { 
            get
            {
                // Collapses runs of whitespace other than CR and LF into one space, keeping line
                // breaks: "a \t b\nc" becomes "a b\nc".
                return content == null ? null : Regex.Replace(content,"[^\\S\\r\\n]+", " ");
            }
            set
            {
                 content  = value;
            }
        }

        [XmlElement("PackageName")]
        public string PackageName 
        { 
            get
            {
                return packageName;
            }
            set
            {
                packageName = value;
                // Drops as many leading characters as the fixed prefix has, without checking that
                // they match, so "com.calnevan.x" gives "X". A shorter value throws
                // ArgumentOutOfRangeException.
                Header = packageName.Substring("com.calnevan.".Length).ToUpper();
            }

        }

        [XmlIgnore]
        private string packageName;

    }
}
