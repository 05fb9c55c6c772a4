/*
 * A list of array items that compares by content and prints a short summary of itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UI_Engine
{
    class ObservableArrayElement : List<ArrayItem>
    {
        public override string ToString()
        {
            switch (Count)
            {
                case 0: return "No Items";
                case 1: return this[0].ToString();
                // Example: three items print as "3 items", and a single item prints as that item
                // itself.
                default: return Count + " items";
            }
        }

        public override bool Equals(object obj)
        {
            var actual = obj as ObservableArrayElement;
            if (actual == null) return false;

            // Equal only when the counts match and the items are pairwise equal in the same order.
            if (Count == actual.Count)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (!object.Equals(this[i], actual[i])) return false;
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
