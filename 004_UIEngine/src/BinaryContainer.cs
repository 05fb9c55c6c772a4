/*
 * Exposes a string-backed bean as raw bytes, converting through UTF-8 for plain string parameters
 * and through Base64 for Base64 parameters, in both directions.
 */
using System;
using System.IO;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using UI_Engine;
namespace UI_Engine
{
    internal class BinaryContainer : ValueContainer<byte[]>
    {
        internal BinaryContainer(Bean bean)
            : base(bean)
        {
            // Only ObservableString beans whose parameter type is StringParam or Base64Param are
            // accepted; anything else throws here, so the getter and setter never see another kind
            // of bean.
            var observableString = bean as ObservableString;
            if (observableString == null)
                throw new Exception("In compatible data type for File Type : " + bean.GetType());

            if (observableString.ParamType != ParamType.StringParam &&
                observableString.ParamType != ParamType.Base64Param)
                throw new Exception("In compatible datatype for File Type : " + observableString.ParamType);
        }

        public override byte[] Value
        {
            get
            {
                var observableString = Bean as ObservableString;
                if (observableString != null)
                {
                    // A null string reads as zero bytes. Example: a Base64Param holding "QUI="
                    // returns the two bytes 0x41 0x42, while invalid Base64 makes Convert throw
                    // FormatException.
                    string value = observableString.Value == null ? string.Empty : observableString.Value;
                    if (observableString.ParamType == ParamType.StringParam)
                        return Encoding.UTF8.GetBytes(value);
                    if (observableString.ParamType == ParamType.Base64Param)
                        return Convert.FromBase64String(value);
                }
                throw new Exception("In compatible data type for File Browser");
            }
            set
            {
                var observableString = Bean as ObservableString;
                if (observableString != null)
                {
                    // The reverse of the getter: bytes are decoded as UTF-8 or re-encoded as
                    // Base64 before being stored as the bean's string.
                    if (observableString.ParamType == ParamType.StringParam)
                        observableString.Value = Encoding.UTF8.GetString(value);
                    else if (observableString.ParamType == ParamType.Base64Param)
                        observableString.Value = Convert.ToBase64String(value);
                }
                else
                    throw new Exception("In compatible data type for File Browser");
            }
        }
    }
}
