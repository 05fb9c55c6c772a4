/*
 * An observable bean for a union parameter, holding a GroupedObject of variant and value. Its
 * factory value pairs the parameter's default variant with param.Value. ToXmlNode writes the
 * current pair either as attributes or, for a row value, as nested bean nodes. Equality and
 * hashing depend only on the current GroupedObject.
 */
using System.Xml;
using System;
namespace UI_Engine{

    internal class ObservableGroupedInteger : ObservableBean<GroupedObject>, ICloneable
    {
        #region Constructors

        public ObservableGroupedInteger(Param param, GroupedObject value)
            : base(param, value, new GroupedObject(param.DefaultVariant, param.Value))
        {
            if (param == null || param.Type == null || param.Type != ParamType.UnionParam)
            {
                throw new InvalidXmlException("Cannot create union from type " + param.Type);
            }
        }

        #endregion

        #region Public Methods

        internal override System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc, string nodeName, Configuration config)
        {
            XmlAttribute ref_attr = doc.CreateAttribute("ref");
            XmlAttribute value_attr = doc.CreateAttribute("value");
            XmlAttribute variant_attr = doc.CreateAttribute("variant");
            XmlNode node = doc.CreateNode(XmlNodeType.Element, nodeName, "");
            ref_attr.Value = RefId;
            // The value attribute is built before the branch, but it is attached only when the
            // value is not an ArrayItem.
            value_attr.Value = Value.Value.ToString();
            variant_attr.Value = Value.VarientRef;
            node.Attributes.Append(ref_attr);
            node.Attributes.Append(variant_attr);
            // An ArrayItem value is written as one "item" child holding each bean's node, with the
            // node name taken from the schema for that bean's RefId. A plain value instead gives
            // attributes: variant "v" with value 5 yields ref, variant="v" and value="5".
            if (this.Value.Value is ArrayItem)
            {
                XmlNode innerNode = doc.CreateNode(XmlNodeType.Element, "item", string.Empty);
                var array = Value.Value as ArrayItem;
                if (array == null)
                    throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                foreach (Bean bean in array)
                {
                    // Beans whose node comes back null are left out of the item element.
                    var innerXmlNode = bean.ToXmlNode(doc, config.schema.getValueTypeFromRef(config, bean.RefId), config);
                    if (innerXmlNode != null) innerNode.AppendChild(innerXmlNode);
                }

                node.AppendChild(innerNode);
            }
            else
            {
                node.Attributes.Append(value_attr);
            }
            return node;
        }

        public ObservableGroupedInteger clone()
        {
            // OriginalValue is cloned, but the current Value is assigned by reference, so the
            // clone's current value is the same GroupedObject instance until either side sets a
            // new one.
            return new ObservableGroupedInteger(Param, OriginalValue == null ? null : OriginalValue.clone()) { Value = Value };
        }

        public object Clone()
        {
            return clone();
        }

        public override bool Equals(object obj)
        {
            var newInteger = obj as ObservableGroupedInteger;
            if (newInteger == null)
                return false;

            // The Param is not compared, so two beans for different parameters with equal current
            // pairs are equal.
            return Object.Equals(this.Value, newInteger.Value);
        }

        public override int GetHashCode()
        {
            int hashValue = 0;
            if (Value != null)
                hashValue = Value.GetHashCode();
            return hashValue;
        }
        #endregion
    }
}
