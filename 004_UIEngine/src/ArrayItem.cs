using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace UI_Engine
{
    /// <summary>
    /// One row of a table value: a bean per column. Two rows are equal when each column holds the
    /// same ref and value.
    /// </summary>
    internal class ArrayItem : List<Bean>, ICloneable
    {
        // The row each grid object was made from, so a grid selection finds its row again.
        private static readonly ConditionalWeakTable<ExpandoObject, ArrayItem> sources = new ConditionalWeakTable<ExpandoObject, ArrayItem>();

        public ArrayItem clone()
        {
            var result = new ArrayItem();
            foreach (Bean bean in this)
            {
                var cloneable = bean as ICloneable;
                result.Add(cloneable == null ? bean : (Bean)cloneable.Clone());
            }
            return result;
        }

        public object Clone()
        {
            return clone();
        }

        /// <summary>
        /// The value of the first unique column.
        /// </summary>
        internal string getHash1(string[] uniqueRefs)
        {
            return ValueOf(uniqueRefs[0]);
        }

        /// <summary>
        /// The values of the other unique columns joined, or "" when there are none.
        /// </summary>
        internal string getHash2(string[] uniqueRefs)
        {
            return string.Join("|", uniqueRefs.Skip(1).Select(ValueOf));
        }

        private string ValueOf(string refId)
        {
            Bean bean = this.FirstOrDefault(x => string.Equals(x.RefId, refId));
            return bean == null || bean.Value == null ? "" : bean.Value.ToString();
        }

        internal XmlNode ToXmlNode(XmlDocument doc, Configuration config)
        {
            XmlNode item = doc.CreateNode(XmlNodeType.Element, "item", string.Empty);
            foreach (Bean bean in this)
            {
                XmlNode node = bean.ToXmlNode(doc, config.schema.getValueTypeFromRef(config, bean.RefId), config);
                if (node != null) item.AppendChild(node);
            }
            return item;
        }

        /// <summary>
        /// A grid object with one property per column, named by the column's param id and holding
        /// the text the schema shows for the value.
        /// </summary>
        internal ExpandoObject ToDynamicObject(Configuration config)
        {
            var result = new ExpandoObject();
            var properties = (IDictionary<string, object>)result;
            foreach (Bean bean in this)
            {
                properties[bean.Param.Id] = config.schema.GetBeanLabel(bean, config);
            }
            sources.Add(result, this);
            return result;
        }

        internal static ArrayItem fromDynamicObject(ExpandoObject dynamicObject)
        {
            ArrayItem item;
            return sources.TryGetValue(dynamicObject, out item) ? item : null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ArrayItem;
            if (other == null || other.Count != Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                if (!string.Equals(this[i].RefId, other[i].RefId) || !Equals(this[i].Value, other[i].Value))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Bean bean in this)
            {
                hash = hash * 31 + (bean.RefId == null ? 0 : bean.RefId.GetHashCode());
            }
            return hash;
        }
    }
}
