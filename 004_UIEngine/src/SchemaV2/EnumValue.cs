/*
 * An enumeration entry that pairs a display label with its numeric value, compares equal only when
 * both match, hashes by the value alone and clones into a fresh pair.
 */
using System;

namespace UI_Engine.SchemaV2
{
    internal class EnumValue : ICloneable
    {
        internal long value;
        internal string label;

        internal EnumValue(string label, long value)
        {
            this.label = label;
            this.value = value;
        }
        public override string ToString()
        {
            return label;
        }

        public override bool Equals(object obj)
        {
            if (obj is EnumValue && (obj as EnumValue).value.Equals(value) && (obj as EnumValue).label.Equals(label))
                return true;
            return false;
        }

        public object Clone()
        {
            return new EnumValue(label, value);
        }

        public override int GetHashCode()
        {
            // Equal entries always share a value, so hashing on the value alone stays consistent
            // with Equals.
            return (int)value;
        }
    }
}
