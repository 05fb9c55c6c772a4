/*
 * A value tagged with the name of the union variant it belongs to. Union beans hold it as their
 * value, and union combo items carry it as their tag.
 */
using System;

namespace UI_Engine.SchemaV2
{
    class UnionObject : ICloneable
    {
        internal string Variant { get; set; }

        internal object Value { get; set; }

        public override string ToString()
        {
            // Shows only the value and leaves out the variant; a null Value throws.
            return Value.ToString();
        }
        public object Clone()
        {
            // The clone copies the value as well when it is ICloneable; otherwise the new object
            // shares it.
            var obj = Value as ICloneable;
            if (obj == null)
                return new UnionObject(Variant, Value);
            else
                return new UnionObject(Variant, obj.Clone());
        }
        internal UnionObject(string variant, object value)
        {
            this.Value = value;
            this.Variant = variant;
        }

        /// <summary>
        /// Equal when both the variant and the value are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as UnionObject;
            return other != null && string.Equals(Variant, other.Variant) && Equals(Value, other.Value);
        }

        /// <summary>
        /// A null Variant or Value throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return Variant.GetHashCode() * 17 + Value.GetHashCode();
        }
    }
}
