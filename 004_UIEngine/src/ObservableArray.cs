/*
 * An observable list of rows for an array parameter, with an optional rule that no two rows share
 * the same hash pair over a set of unique column references. Each edit builds a candidate list and
 * rejects it if the rule fails. Otherwise it calls NotifyObservers before changing the rows and
 * NotifyObservers(true) after. ToXmlNode writes the rows under one array element.
 */
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System;
namespace UI_Engine
{
    internal class ObservableArray : ObservableBean<ArrayElement>, ICloneable
    {
        #region Constructors

        /// <summary>
        /// Null current or factory values become empty lists, so the row lists start non-null. The
        /// parameter must be of ArrayParam type.
        /// </summary>
        internal ObservableArray(Param param, ArrayElement currentValue, ArrayElement factoryValue, string[] UniqueRefs)
            : base(param, currentValue ?? new ArrayElement(), factoryValue ?? new ArrayElement())
        {
            if (param == null || param.Type == null || param.Type != ParamType.ArrayParam)
            {
                throw new InvalidXmlException("Cannot create array from type " + param.Type);
            }
            _uniqueItems = UniqueRefs;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Two rows collide when both hash values match those of one earlier row. For example,
        /// rows (A,X), (B,Y), (A,Y) are all kept, while (A,X) again is rejected.
        /// </summary>
        private bool isUnique(List<ArrayItem> items)
        {
            // With no unique references or no rows there is nothing to compare, so the list counts
            // as unique.
            if (_uniqueItems != null && items != null && items.Count > 0 && _uniqueItems.Length > 0)
            {
                var mainHashList = new List<string>();
                var subHashList = new List<string>();

                foreach (ArrayItem item in items)
                {
                    string hash1 = item.getHash1(_uniqueItems);
                    string hash2 = item.getHash2(_uniqueItems);
                    // Each row is checked against all earlier rows, so the first row never
                    // collides and the cost grows with the square of the row count.
                    if (Enumerable.Range(0, mainHashList.Count).Any(i => mainHashList[i] == hash1 && subHashList[i] == hash2))
                    {
                        return false;
                    }

                    mainHashList.Add(hash1);
                    subHashList.Add(hash2);
                }
            }
            return true;
        }
        #endregion

        #region Public Methods

        internal bool AddItem(ArrayItem item)
        {
            if (_uniqueItems != null && _uniqueItems.Length > 0)
            {
                // The check runs on a copy with the new row appended, so a rejected row leaves
                // _value unchanged and observers are not notified.
                var newItems = _value.ToList();
                newItems.Add(item);
                if (!isUnique(newItems))
                {
                    return false;
                }
            }
            NotifyObservers();
            _value.Add(item);
            NotifyObservers(true);
            return true;
        }

        internal bool EditItem(ArrayItem oldItem, ArrayItem newItem)
        {
            if (_uniqueItems != null && _uniqueItems.Length > 0)
            {
                var newItems = _value.ToList();
                // IndexOf finds the first row equal to oldItem. If there is none, the check is
                // skipped, the lookup below also fails, and false is returned without notifying.
                int indexOfOlder = newItems.IndexOf(oldItem);
                if (indexOfOlder != -1)
                {
                    newItems[indexOfOlder] = newItem;
                    if (!isUnique(newItems)) return false;
                }
            }
            int i = _value.IndexOf(oldItem);
            if (i != -1)
            {
                NotifyObservers();
                _value[i] = newItem;
                NotifyObservers(true);
                return true;
            }
            else
            {
                return false;
            }
        }

        internal void RemoveItem(ArrayItem item)
        {
            // NotifyObservers runs even when item is absent, but NotifyObservers(true) follows
            // only an actual removal.
            NotifyObservers();
            if (_value.Remove(item))
            {
                NotifyObservers(true);
            }
        }

        internal void RemoveItems(List<ArrayItem> items)
        {
            bool anyOneRemoved = false;
            NotifyObservers();
            // Each item removes only its first equal row. The closing NotifyObservers(true) is
            // sent once, and only when at least one row was removed.
            foreach (ArrayItem item in items)
            {
                anyOneRemoved |= _value.Remove(item);
            }
            if (anyOneRemoved)
            {
                NotifyObservers(true);
            }
        }

        internal override System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc, string nodeName, Configuration config)
        {
            // Only the array element name is accepted; any other node name throws
            // InvalidXmlException.
            if (!nodeName.Equals(DxuSchema.Array))
            {
                throw new InvalidXmlException(string.Format("nodeName - Expected: {0}. Got: {1}", DxuSchema.Array, nodeName));
            }
            XmlAttribute ref_attr = doc.CreateAttribute("ref"); ref_attr.Value = RefId;

            XmlNode parentNode = doc.CreateNode(XmlNodeType.Element, nodeName, "");
            parentNode.Attributes.Append(ref_attr);

            if (_value != null && _value.Count > 0)
            {
                foreach (ArrayItem item in _value)
                {
                    XmlNode node = item.ToXmlNode(doc, config);
                    // Rows whose ToXmlNode gives null are left out, so an empty or fully skipped
                    // list yields a bare element with only the ref attribute.
                    if (node != null) parentNode.AppendChild(node);
                }
            }
            return parentNode;
        }

        public ObservableArray clone()
        {
            // The original, factory and current values are all deep-cloned, so the clone shares
            // no row list.
            return new ObservableArray(Param, OriginalValue.clone(), FactoryValue.clone(), _uniqueItems) { Value = Value.clone() };
        }

        public object Clone()
        {
            return clone();
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// The column references that define row uniqueness; null or empty turns the rule off.
        /// </summary>
        private readonly string[] _uniqueItems;
        #endregion
    }
}
