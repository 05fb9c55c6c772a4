/*
 * An immutable pair of a variant reference and a value, used by union parameters, with value
 * equality over both parts and a hash built to match. Numeric strings are turned into int on
 * construction, so a value read from text and one set as a number compare equal.
 */
using System;
namespace UI_Engine
{
    internal class GroupedObject : ICloneable
    {
        #region Constructors

        public GroupedObject(string varient, object value)
        {
            VarientRef = varient;
            int integer_value;
            // For example, ("v", "5") stores the int 5 and equals ("v", 5), while ("v", "5a")
            // keeps the string.
            if (value is string && int.TryParse(value as string, out integer_value))
            {
                Value = integer_value;
            }
            else
            {
                Value = value;
            }
        }

        #endregion

        #region Public Methods

        public override bool Equals(object obj)
        {
            var newObject = obj as GroupedObject;
            if (newObject == null)
                return false;

            return (string.Equals(this.VarientRef, newObject.VarientRef) && Object.Equals(this.Value, newObject.Value));
        }

        public override int GetHashCode()
        {
            int hashValue = 0;
            if (VarientRef != null)
                hashValue = VarientRef.GetHashCode();
            // The Value's own hash, as Equals compares with Object.Equals. A null Value gives 0.
            return (Value == null ? 0 : Value.GetHashCode()) ^ hashValue;
        }

        public override string ToString()
        {
            // For value 5 and variant "v", this gives "5 (v)".
            return string.Format("{0} ({1})", Value, VarientRef);
        }

        public GroupedObject clone()
        {
            // The Value reference is passed on, not copied, so a mutable Value object is shared
            // with the clone.
            return new GroupedObject(VarientRef, Value);
        }

        public object Clone()
        {
            return clone();
        }

        #endregion

        #region Public Fields

        internal readonly string VarientRef;
        internal readonly object Value;

        #endregion
    }
}
