/*
 * Abstract base for a configuration parameter built from one XML element. The constructor keeps
 * that element and looks up the parameter's type from the element name through the configuration's
 * schema. Min and Max return the explicit bounds in _min and _max when they are set, and otherwise
 * a default range chosen by that type.
 */
using System.Xml;

namespace UI_Engine
{
    internal abstract class Param
    {
        /// <summary>
        /// The XML element this parameter was built from, set once in the constructor; CopyValues
        /// reads its name to name the value element it writes.
        /// </summary>
        internal readonly XmlNode ParamNode;
        internal ParamType? Type { get; set; }
        internal string Label { get; set; }
        internal string Id { get; set; }
        internal string Ref { get; set; }
        internal string Value { get; set; }
        internal string DefaultVariant { get; set; }
        /// <summary>
        /// Explicit bounds; null means Min and Max fall back to DefautlMin and DefautlMax.
        /// </summary>
        protected decimal? _min;
        protected decimal? _max;
        internal string Format { get; set; }
        internal int? MaxLength { get; set; }
        internal string[] VariantRefs { get; set; }
        internal string[] UniqueRefs { get; set; }
        internal System.Collections.Generic.Dictionary<string, object> NewSetValues { get; set; }
        internal XmlNode ArrayValueNode {
            get; set;
        }
        internal bool HideColumn {
            get; set;
        }

        internal string ValueEquals {
            get; set;
        }

        internal string EnumEqual {
            get; set;
        }
        internal ObservableBoolean EnclosedBean { get; set; }
        /// <summary>
        /// Returns the explicit lower bound, or else the type's default, e.g. with Type LongParam
        /// and _min null, Min is -9223372036854775808.
        /// </summary>
        public decimal Min
        {
            get
            {
                if (_min != null)
                {
                    return (decimal)_min;
                }
                else
                {
                    return DefautlMin;
                }
            }
        }
        public decimal Max
        {
            get
            {
                if (_max != null)
                {
                    return (decimal)_max;
                }
                else
                {
                    return DefautlMax;
                }
            }
        }

        /// <summary>
        /// Default lower bound by type: long range for LongParam, decimal range for FloatParam, and
        /// int range for anything else, including a null Type, since a null nullable compares
        /// unequal to both constants.
        /// </summary>
        public decimal DefautlMin
        {
            get
            {
                if (Type == ParamType.LongParam)
                {
                    return System.Convert.ToDecimal(long.MinValue);
                }
                else if (Type == ParamType.FloatParam)
                {
                    // float.MinValue (about -3.4E+38) lies outside the decimal range, so the
                    // decimal minimum stands for it.
                    return decimal.MinValue;
                }

                return System.Convert.ToDecimal(int.MinValue);
            }
        }

        public decimal DefautlMax
        {
            get
            {
                if (Type == ParamType.LongParam)
                {
                    return System.Convert.ToDecimal(long.MaxValue);
                }
                else if (Type == ParamType.FloatParam)
                {
                    return decimal.MaxValue;
                }

                return System.Convert.ToDecimal(int.MaxValue);
            }
        }
        internal Param(XmlNode paramNode, Configuration config)
        {
            ParamNode = paramNode;
            // Type depends on config.schema being set before any Param is built; a null result
            // leaves Min and Max at the int bounds.
            Type = config.schema.GetTypeFromName(paramNode.Name);
        }
    }
}
