/*
 * A row list for array parameters. It gives value equality over its rows in order, a short display
 * text, and a deep copy that clones every row.
 */
using System.Collections.Generic;
using System;
namespace UI_Engine
{
    internal class ArrayElement : List<ArrayItem>, ICloneable
    {
        public override string ToString()
        {
            // For example, 0 rows gives "No Items", one row gives that row's own text, and 3 rows
            // gives "3 items".
            switch (this.Count)
            {
                case 0: return "No Items";
                case 1: return this[0].ToString();
                default:
                    return Count + " items";
            }
        }

        public override bool Equals(object obj)
        {
            var newElement = obj as ArrayElement;
            if (newElement == null)
                return false;

            ArrayItem[] items = this.ToArray();
            ArrayItem[] otherItems = newElement.ToArray();

            if (items.Length == otherItems.Length)
            {
                // Rows are compared pairwise by position, so the same rows in another order are
                // not equal.
                for (int h = 0; h < Count; h++)
                {
                    if (!object.Equals(items[h], otherItems[h]))
                        return false;
                }
                return true;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public ArrayElement clone()
        {
            var result = new ArrayElement();
            // ToArray takes a snapshot and each row is cloned, so the copy shares no ArrayItem
            // with this list.
            foreach (ArrayItem item in this.ToArray())
            {
                result.Add(item.clone());
            }
            return result;
        }
        public object Clone()
        {
            return clone();
        }
    }
}
