/*
 * Builds an in-memory model of a configuration document from XML. It records the top-level
 * sections, maps each non-blank id in the tree to its node, and turns shared enums and structs in
 * commons into reusable definitions. It then reads params, values, rules and notes into the keyed
 * collections inherited from UI_Engine.Configuration. The section nodes found by indexNodes feed
 * the other index methods, and value parsing looks each ref up in Params, so values only resolve
 * once their params are indexed. GetObservableValue converts each value element into a typed
 * observable bean; array and union values recurse back into it through GetArrayItems, GetArrayItem
 * and GetArrayItemFromUnion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UI_Engine;

namespace UI_Engine.SchemaV1
{
    public class Configuration : UI_Engine.Configuration
    {

        /// <summary>
        /// Supplies a fresh DxuSchema to the base constructor; nothing else is set up here.
        /// </summary>
        public Configuration(XmlDocument doc, XmlNode configNode) 
            : base(doc, configNode, new DxuSchema())
        {
        }

        /// <summary>
        /// Builds a typed bean for the param whose id is refId from an untyped value, going through
        /// value.ToString() and, for numeric kinds, a parse, so a null value throws
        /// NullReferenceException. Returns null when Search.ParamFromId finds no param or the param
        /// has no type.
        /// </summary>
        internal override Bean ConstructBean(String refId, object value)
        {
            UI_Engine.Param param = Search.ParamFromId(refId);
            if (param == null || param.Type == null) return null;
 
            // Every text-like kind below takes the same path: the value's string form is stored
            // unchanged, with no format check.
            switch (param.Type)
            {
                case ParamType.BoolParam:
                    return new ObservableBoolean(param, Utility.ParseBool(value.ToString()));
                case ParamType.StringParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.BinHexParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.UnicodeParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.UriParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.Base64Param:
                    return new ObservableString(param, value.ToString());
                case ParamType.IpAddressParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.Pwd2Param:
                    return new ObservableString(param, value.ToString());
                case ParamType.SHA512PasswordParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.TimeParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.DateParam:
                    return new ObservableString(param, value.ToString());
                case ParamType.DateTimeParam:
                    return new ObservableString(param, value.ToString());
                //INT
                case ParamType.IntegerParam:
                    // Int32.Parse, Int64.Parse, float.Parse and double.Parse use the current
                    // culture and throw FormatException or OverflowException on bad text; for
                    // example, "3000000000" overflows IntegerParam but fits LongParam.
                    return new ObservableInteger(param, Int32.Parse(value.ToString()));
                case ParamType.LongParam:
                    return new ObservableLong(param, Int64.Parse(value.ToString()));
                case ParamType.FloatParam:
                    return new ObservableFloat(param, float.Parse(value.ToString()));
                case ParamType. DoubleParam:
                    return new ObservableDouble(param, double.Parse(value.ToString()));
                //ENUM
                case ParamType.EnumsParam:
                    // The parsed number is passed for both arguments of ObservableBean<long>, the
                    // same form the Enums case in GetObservableValue uses.
                    return new ObservableBean<long>(param, long.Parse(value.ToString()), long.Parse(value.ToString()));
                
                case ParamType.UnionParam:
                    // The raw value is paired with the first variant reference of the param, so
                    // VariantRefs must hold at least one entry or the indexing throws.
                    return new ObservableGroupedInteger(param, new GroupedObject(param.VariantRefs[0], value));
                case UI_Engine.ParamType.ArrayParam:
                    // Array params get no bean from a single value here; array beans are built
                    // from XML in the Array case of GetObservableValue.
                    return null;
                default:
                    // Any other type, including one in ParamType that has no case here, ends in
                    // InvalidXmlException.
                    throw new InvalidXmlException("Unknown Param type: "+param.Type);   
            }
           
        }

        /// <summary>
        /// Collects one ArrayItem per element child named item that has content, and drops items
        /// for which GetArrayItem finds no bean. The result is never null: a null node, a node not
        /// named array, or one without children yields an empty ArrayElement, so callers need no
        /// null check.
        /// </summary>
        internal override ArrayElement GetArrayItems(XmlNode arrayNode)
        {
            ArrayElement ae = new ArrayElement();
            if (arrayNode != null
                && String.Equals(arrayNode.Name, "array")
                && arrayNode.HasChildNodes)
            {
                // Example: an array with one item holding a value element and one empty item gives
                // a single entry, because the empty item fails HasChildNodes.
                ae.AddRange(from XmlNode childNode in arrayNode
                            where childNode.NodeType == XmlNodeType.Element
                                            && String.Equals(childNode.Name, "item")
                                            && childNode.HasChildNodes
                            select GetArrayItem(childNode)
                                into item
                                where item != null
                                select item);
            }
            return ae;
        }

        /// <summary>
        /// Turns the item element inside a union value into an ArrayItem by converting each element
        /// child with GetObservableValue; itemNode must not be null. It returns null rather than an
        /// empty item when nothing converts, which makes the Union case in GetObservableValue
        /// return null as well.
        /// </summary>
        internal override ArrayItem GetArrayItemFromUnion(XmlNode itemNode)
        {
            ArrayItem ai = new ArrayItem();
            if (itemNode.NodeType == XmlNodeType.Element
                    &&
                    String.Equals(itemNode.Name, "item") && itemNode.HasChildNodes)
            {
                ai.AddRange(from XmlNode childNode in itemNode.ChildNodes
                        where childNode.NodeType == XmlNodeType.Element
                        select GetObservableValue(childNode)
                        into mrBean
                        where mrBean != null
                        select mrBean);
            }
            if (ai.Count > 0)
            {
                return ai;
            }
            return null;
        }

        /// <summary>
        /// Converts one array entry the same way: each element child becomes a bean, null results
        /// are skipped, and null is returned when none remain so that GetArrayItems can filter the
        /// entry out. A child can itself be an array value, so this recursion follows nested arrays
        /// to any depth.
        /// </summary>
        internal override ArrayItem GetArrayItem(XmlNode itemNode)
        {
            ArrayItem ai = new ArrayItem();
            if (itemNode.NodeType == XmlNodeType.Element
                    && String.Equals(itemNode.Name, "item") && itemNode.HasChildNodes)
            {
                ai.AddRange(from XmlNode childNode in itemNode.ChildNodes
                            where childNode.NodeType == XmlNodeType.Element
                            select GetObservableValue(childNode)
                                into mrBean
                                where mrBean != null
                                select mrBean);
            }
            if (ai.Count > 0)
            {
                return ai;
            }
            return null;
        }

        /// <summary>
        /// Inserts or replaces the note for id, so the last call for a given id wins.
        /// </summary>
        internal override void AddOrEditNote(string id, string comment) 
        {
            if (Notes.ContainsKey(id))
            {
                Notes[id] = comment;
            }
            else
            {
                Notes.Add(id, comment);
            }
        }
        /// <summary>
        /// Stores the direct element children of the configuration root, by name, into the section
        /// fields that the other index methods read. A section that never appears leaves its field
        /// as it was, and the dependent index method does nothing while that field is null. Unknown
        /// names are ignored, and when a name repeats, the field ends up holding the last such
        /// element.
        /// </summary>
        protected override void indexNodes(XmlNode configNode)
        {
            foreach (XmlNode childNode in configNode.ChildNodes)
            {
                if (childNode != null && childNode.NodeType == XmlNodeType.Element)
                {
                    switch (childNode.Name)
                    {
                        case "deviceInfo":
                            DeviceInfoNode = childNode;
                            break;
                        case "commons":
                            CommonNode = childNode;
                            break;
                        case "params":
                            ParamNode = childNode;
                            break;
                        case "rules":
                            RuleNode = childNode;
                            break;
                        case "views":
                            ViewNode = childNode;
                            break;
                        case "values":
                            ValueNode = childNode;
                            break;
                        case "messages":
                            MessageNode = childNode;
                            break;
                        case "user":
                            UserNode = childNode;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the subtree depth-first in document order and maps each non-blank id attribute to
        /// its node. The first occurrence is added before the second is reached, so a repeated id
        /// throws InvalidXmlException at the second one. Blank ids are not registered, and
        /// non-element nodes such as text carry no attributes and are passed over.
        /// </summary>
        protected override void indexIds(XmlNode node)
        {
            if (node != null)
            {
                if (node.Attributes != null
                    && node.Attributes.Count > 0)
                {
                    XmlAttribute idAttribute = node.Attributes["id"];
                    if (idAttribute != null && !String.IsNullOrWhiteSpace(idAttribute.Value))
                    {
                        if (Ids.ContainsKey(idAttribute.Value))
                        {
                            throw new InvalidXmlException("Duplicate DxuId: " + idAttribute.Value);
                        }
                        Ids.Add(idAttribute.Value, node);
                    }

                }
                if (node.HasChildNodes)
                {
                    foreach (XmlNode childNode in node)
                    {
                        indexIds(childNode);
                    }
                }
            }
        }

        /// <summary>
        /// Registers each shared element directly under commons as an enum definition through
        /// AddSharedEnum; struct children are picked up by indexStructInCommons instead.
        /// </summary>
        protected override void indexSharedInCommons()
        {
            if (CommonNode != null && CommonNode.HasChildNodes)
            {
                foreach (XmlNode node in CommonNode)
                    if (node.NodeType == XmlNodeType.Element
                        && String.Equals(node.Name, "shared"))
                    {
                        AddSharedEnum(node);
                    }
            }
        }
        /// <summary>
        /// Builds a DxuEnum from a shared element in one of two forms: an enumRange whose children
        /// get consecutive values from a start number, or a list of enum children with explicit
        /// label and value. The shared element must carry an id attribute, because its Value is
        /// read without a null check. The enum goes into Commons only when that id is non-blank and
        /// at least one element was added, so an empty definition is dropped.
        /// </summary>
        private void AddSharedEnum(XmlNode sharedNode)
        {
            if (sharedNode != null
                && sharedNode.HasChildNodes)
            {
                DxuEnum newEnum = new DxuEnum(sharedNode.Attributes["id"].Value, this);
                if(HasEnumRage(sharedNode))
                {
                    // Example: a start of 5 with children labelled A, B and C gives A=5, B=6 and
                    // C=7, because the post-increment hands out the current number before
                    // advancing.
                    int startValue = GetStartEnumRange(sharedNode);
                    // Only the first element child, the enumRange, is walked; each of its
                    // children is assumed to carry a "label" attribute.
                    foreach (XmlNode elementNode in sharedNode.ChildNodes.OfType<XmlElement>().First().ChildNodes)
                    {
                        newEnum.Add(new DxuEnumElement(elementNode.Attributes["label"].Value, startValue++));
                    }
                }
                else
                {
                    // Only children named enum count. A missing label or value attribute throws
                    // NullReferenceException, and a non-numeric value throws from Int32.Parse.
                    foreach (XmlNode childNode in sharedNode.ChildNodes)
                    {
                        if (childNode.NodeType == XmlNodeType.Element
                            && String.Equals(childNode.Name, "enum"))
                        {
                            string label = childNode.Attributes["label"].Value;
                            int elem_value = Int32.Parse(childNode.Attributes["value"].Value);
                            newEnum.Add(new DxuEnumElement(label, elem_value));
                        }
                    }
                }
                if (!String.IsNullOrWhiteSpace(newEnum.Id) && newEnum.Get.Length > 0)
                {
                    Commons.Add(newEnum.Id, newEnum);
                }
            }
        }
        
        /// <summary>
        /// Decides the form from the first element child only. It returns true when that child is
        /// named enumRange, and false when it has any other name or when no element child exists;
        /// text and comment nodes before it are skipped.
        /// </summary>
        public bool HasEnumRage(XmlNode sharedNode)
        {
            if (sharedNode != null
                && sharedNode.HasChildNodes)
            {
                foreach (XmlNode node in sharedNode.ChildNodes)
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        return String.Equals(node.Name, "enumRange");
                    }
            }
            return false;
        }

        /// <summary>
        /// Reads the start number from the value attribute while looping over all element children,
        /// so the result comes from the last element child. That is the same element AddSharedEnum
        /// walks when the enumRange is the only element child.
        /// </summary>
        private int GetStartEnumRange(XmlNode sharedNode)
        {
            int result = 0;
            if (sharedNode != null
                && sharedNode.HasChildNodes)
            {
                foreach (XmlNode node in sharedNode.ChildNodes)
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // TryParse writes 0 into the result on failure, which overwrites any
                        // earlier parsed value; a missing value gives 0 as well.
                        Int32.TryParse(node.Attributes["value"]?.Value, out result);
                    } 
            }
            return result;
        }

        /// <summary>
        /// Registers each struct element directly under commons through AddSharedStruct.
        /// </summary>
        protected override void indexStructInCommons()
        {
            if (CommonNode != null && CommonNode.HasChildNodes)
            {
                foreach (XmlNode node in CommonNode)
                    if (node.NodeType == XmlNodeType.Element
                        && String.Equals(node.Name, "struct"))
                    {
                        AddSharedStruct(node);
                    }
            }
        }
        /// <summary>
        /// Turns each child of a struct element into a Param through schema.GetParam. Every Param
        /// with a non-blank id is added both to the struct and to the global Params, so struct
        /// members can be found by id like top-level params. GetParam must return a non-null Param
        /// for every child it is given, non-element nodes included, because its Id is read
        /// directly. The struct is added to Commons even when no member was added.
        /// </summary>
        private void AddSharedStruct(XmlNode sharedNode)
        {
            if (sharedNode != null
                && sharedNode.HasChildNodes)
            {
                // The id attribute is required here as well; without it, reading Value throws
                // NullReferenceException.
                DxuStruct newStruct = new DxuStruct(sharedNode.Attributes["id"].Value);
                foreach (XmlNode childNode in sharedNode)
                {
                    UI_Engine.Param ctrlObj = schema.GetParam(childNode, this);
                    if (!String.IsNullOrWhiteSpace(ctrlObj.Id))
                    {
                        newStruct.Add(ctrlObj);
                        Params.Add(ctrlObj.Id, ctrlObj);
                    }
                }
                Commons.Add(newStruct.Id, newStruct);
            }
        }

        /// <summary>
        /// Converts every child of the params section with schema.GetParam and keeps each result
        /// whose id is non-blank and not yet present. The query is lazy, so the ContainsKey filter
        /// runs after earlier results have been added: with two params of id a, the first is kept
        /// and the second is skipped without error. Ids that are already present, such as struct
        /// members added from commons earlier, are skipped the same way.
        /// </summary>
        protected override void indexParams()
        {
            if (ParamNode != null && ParamNode.HasChildNodes)
            {
                foreach (Param param in from XmlNode childNode in ParamNode 
                                        select schema.GetParam(childNode, this)
                                        into param 
                                        where !String.IsNullOrWhiteSpace(param.Id) && !Params.ContainsKey(param.Id) select param)
                {
                    Params.Add(param.Id, param);

                }
            }
        }

        /// <summary>
        /// Builds a bean for each child of the values section and keeps the first one per RefId,
        /// using the same lazy filter as indexParams. GetObservableValue throws for a ref that has
        /// no entry in Params, so Params has to be filled before this runs.
        /// </summary>
        protected override void indexValues()
        {
            if (ValueNode != null && ValueNode.HasChildNodes)
            {
                foreach (var mrBean in from XmlNode childNode in ValueNode 
                                       select GetObservableValue(childNode) 
                                       into mrBean 
                                       where mrBean != null && !Values.ContainsKey(mrBean.RefId) select mrBean)
                {
                    Values.Add(mrBean.RefId, mrBean);
                }
            }
        }

        /// <summary>
        /// Converts one value element into a typed bean for the param named by its ref attribute.
        /// The element name selects the expected ParamType, and a mismatch throws
        /// InvalidXmlException naming the type found; an unknown element name or a ref missing from
        /// Params throws as well. Non-element nodes and elements without a non-blank ref give null,
        /// which callers filter out.
        /// </summary>
        private Bean GetObservableValue(XmlNode valueNode)
        {
            if (valueNode.NodeType == XmlNodeType.Element
                        && valueNode.Attributes != null
                        && valueNode.Attributes.Count > 0)
            {
                XmlAttribute refAttribute = valueNode.Attributes["ref"];
                if (refAttribute != null && !String.IsNullOrWhiteSpace(refAttribute.Value))
                {

                    string refId = refAttribute.Value;
                    if (String.IsNullOrWhiteSpace(refId))
                    {
                        throw new InvalidXmlException(String.Format(@"Reference cannot be null for value tag: {0}", valueNode.Name));
                    }
                    if (Params.ContainsKey(refId))
                    {
                        UI_Engine.Param param = Params[refId];
                        // Most cases read the Value of the value attribute directly, so a missing
                        // attribute there raises NullReferenceException; only the String case
                        // checks for it and reports InvalidXmlException.
                        switch (valueNode.Name)
                        {
                            case DxuSchema.Bool:
                                if (param.Type != ParamType.BoolParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Bool value must reference BoolParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttribute = valueNode.Attributes["value"];
                                return new ObservableBoolean(param,Utility.ParseBool(valueAttribute.Value));
                            case DxuSchema.String:
                                if (param.Type != ParamType.StringParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"String value must reference StringParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeStr = valueNode.Attributes["value"];
                                if (valueAttributeStr == null)
                                    throw new InvalidXmlException("Value attribute is missing for DxuId " + refId);

                                return new ObservableString(param, valueAttributeStr.Value);
                            case DxuSchema.Unicode:
                                if (param.Type != ParamType.UnicodeParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Unicode value must reference UnicodeParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeUnicode = valueNode.Attributes["value"];

                                return new ObservableString(param, valueAttributeUnicode.Value);
                            case DxuSchema.BinHex:
                                if (param.Type != ParamType.BinHexParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"BinHex value must reference BinHexParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeBinHex = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeBinHex.Value);
                            case DxuSchema.Uri:
                                if (param.Type != ParamType.UriParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Uri value must reference UriParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeUri = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeUri.Value);
                            case DxuSchema.Base64:
                                if (param.Type != ParamType.Base64Param)
                                {
                                    throw new InvalidXmlException(String.Format(@"Base64 value must reference Base64Param. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeBase64 = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeBase64.Value);
                            case DxuSchema.IpAddress:
                                if (param.Type != ParamType.IpAddressParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"IpAddress value must reference IpAddressParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeIpAddress = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeIpAddress.Value);
                            case DxuSchema.Pwd2:
                                if (param.Type != ParamType.Pwd2Param)
                                {
                                    throw new InvalidXmlException(String.Format(@"Pwd2 value must reference Pwd2Param. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributePwd2 = valueNode.Attributes["value"];
                                // The stored string is not the attribute text itself: the text
                                // goes through Utils.base64Decode and then Utils.EncryptDecrypt.
                                return new ObservableString(param, Utils.EncryptDecrypt(Utils.base64Decode(valueAttributePwd2.Value)));
                            case DxuSchema.SHA512PasswordValue:
                                if (param.Type != ParamType.SHA512PasswordParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"SHA512Password value must reference SHA512PasswordParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributePassword = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributePassword.Value);
                            case DxuSchema.Time:
                                if (param.Type != ParamType.TimeParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Time value must reference TimeParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeTime = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeTime.Value);
                            case DxuSchema.Date:
                                if (param.Type != ParamType.DateParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Date value must reference DateParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeDate = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeDate.Value);
                            case DxuSchema.DateTime:
                                if (param.Type != ParamType.DateTimeParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"DateTime value must reference DateTimeParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeDateTime = valueNode.Attributes["value"];
                                return new ObservableString(param, valueAttributeDateTime.Value);
                            case DxuSchema.Integer:
                                if (param.Type != ParamType.IntegerParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Integer value must reference IntegerParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeInteger = valueNode.Attributes["value"];
                                // A value outside the Int32 range, such as 2147483648, throws
                                // OverflowException here even though the Long case would accept
                                // it.
                                return new ObservableInteger(param, Int32.Parse(valueAttributeInteger.Value));
                            case DxuSchema.Long:
                                if (param.Type != ParamType.LongParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Long value must reference LongParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeLong = valueNode.Attributes["value"];
                                return new ObservableLong(param,Int64.Parse(valueAttributeLong.Value));
                            case DxuSchema.Float:
                                if (param.Type != ParamType.FloatParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Float value must reference FloatParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeFloat = valueNode.Attributes["value"];
                                return new ObservableFloat(param, float.Parse(valueAttributeFloat.Value));
                            case DxuSchema.Double:
                                if (param.Type != ParamType.DoubleParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Double value must reference DoubleParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeDouble = valueNode.Attributes["value"];
                                return new ObservableDouble(param, double.Parse(valueAttributeDouble.Value));
                            case DxuSchema.Enums:
                                if (param.Type != ParamType.EnumsParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Enums value must reference EnumsParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeEnum = valueNode.Attributes["value"];
                                // The parsed number is passed for both arguments, as in the
                                // EnumsParam case of ConstructBean.
                                return new ObservableBean<long>(param, Int64.Parse(valueAttributeEnum.Value), Int64.Parse(valueAttributeEnum.Value));
                            case DxuSchema.Union:
                                if (param.Type != ParamType.UnionParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Union value must reference UnionParam. Found: {0}", param.Type));
                                }
                                XmlAttribute valueAttributeUnion = valueNode.Attributes["value"];
                                XmlAttribute valueAttributeVariant = valueNode.Attributes["variant"];
                                // A union is given either inline, with value and variant
                                // attributes, or as exactly one child node holding an item. Both
                                // forms need the variant attribute, because its Value is read
                                // without a check.
                                if (valueAttributeUnion == null)
                                {
                                    // ChildNodes.Count counts every node kind, so whitespace or a
                                    // comment beside the item pushes the count above one and leads
                                    // to the exception below. FirstChild must also be the item
                                    // element for GetArrayItemFromUnion to accept it.
                                    if (valueNode.HasChildNodes && valueNode.ChildNodes.Count == 1)
                                    {
                                       ArrayItem childValue=GetArrayItemFromUnion(valueNode.FirstChild);
                                       // A union with no convertible child yields no bean, and the
                                       // caller drops the null like any other value that does not
                                       // convert.
                                       if (childValue == null) return null;
                                       
                                       return new ObservableGroupedInteger(param, new GroupedObject(valueAttributeVariant.Value, childValue));
                                    }
                                    throw new InvalidXmlException("The XML does not match the DXU XML Schema"); 
                                }
                                else 
                                    return new ObservableGroupedInteger(param, new GroupedObject(valueAttributeVariant.Value, Utility.ParseInt(valueAttributeUnion.Value)));
                            case DxuSchema.Array:
                                if (param.Type != ParamType.ArrayParam)
                                {
                                    throw new InvalidXmlException(String.Format(@"Array value must reference ArrayParam. Found: {0}", param.Type));
                                }
                                // Default items come from the value element's own item children,
                                // and the second list comes from the param's ArrayValueNode.
                                // GetArrayItems returns an empty list for either one when its node
                                // is missing or not named array.
                                ArrayElement defaultValues = GetArrayItems(valueNode);
                                ArrayElement values = GetArrayItems(param.ArrayValueNode);

                                return new ObservableArray(param, defaultValues, values, param.UniqueRefs);
                            default:
                                throw new InvalidXmlException("Unknown value node: " + valueNode.Name);
                        }
                    }
                    else
                    {
                        throw new InvalidXmlException("No Param found for value reference " + refId);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns each element child of the rules section into RuleDetails and registers only those
        /// with at least one source and at least one destination; incomplete ones returned by
        /// indexRule are dropped here.
        /// </summary>
        protected override void indexRules()
        {
            if (RuleNode != null && RuleNode.HasChildNodes)
            {
                foreach (var rd in from XmlNode childNode in RuleNode.ChildNodes
                            where childNode.NodeType == XmlNodeType.Element
                            select indexRule(childNode)
                                into rd
                                where rd != null
                                && rd.RuleDests != null
                                && rd.Source!=null
                                && rd.RuleDests.Length > 0
                                && rd.Source.Length>0
                                select rd)
                {
                    AddRule(rd);
                }
            }
        }
        /// <summary>
        /// Builds the RuleDetails for one rule element. A rule with a condition child takes its
        /// sources from rd.IndexSources and its destinations from the rule element's own name and
        /// attributes. Without a condition, only a range rule is usable: it applies
        /// unconditionally, with its min and max refs as sources. Every other early return leaves
        /// Source or RuleDests unset so that indexRules discards the result; null comes back only
        /// for a null or non-element node.
        /// </summary>
        private RuleDetails indexRule(XmlNode ruleNode)
        {
            if (ruleNode != null && ruleNode.NodeType == XmlNodeType.Element)
            {
                RuleDetails rd = new RuleDetails();
                XmlNode ruleConditionNode = FindConditionNodeInRules(ruleNode);
                if (ruleConditionNode == null)
                {
                    if (String.Equals(ruleNode.Name, "range"))
                    {
                        RuleDestination[] rDests = FindRuleDests(ruleNode);
                        if (rDests == null || rDests.Length == 0)
                        {
                            return rd;
                        }
                        rd.ConditionNode = null;
                        rd.hasCondition = false;
                        rd.RuleDests = rDests;
                        // Example: range with min="lo" and max="hi" yields the dests RANGE_MAX hi
                        // and then RANGE_MIN lo, so Source becomes [hi, lo] and the rule is filed
                        // under both ids.
                        rd.Source = (from RuleDestination dest in rDests
                                     where !String.IsNullOrWhiteSpace(dest.RefId)
                                     select dest.RefId).ToArray();
                    }

                    return rd;
                }
                rd.ConditionNode = ruleConditionNode;
                rd.hasCondition = true;
                // Sources are checked before destinations are looked up, so a condition that
                // produces no sources returns early with RuleDests left unset.
                rd.IndexSources();
                if (rd.Source == null || rd.Source.Length == 0)
                {
                    return rd;
                }
                rd.RuleDests = FindRuleDests(ruleNode);
                return rd;
            }
            return null;
        }
        /// <summary>
        /// Files the same RuleDetails instance under each of its source ids. A source listed twice,
        /// such as a range whose min and max name the same id, puts the rule twice into that id's
        /// list.
        /// </summary>
        private void AddRule(RuleDetails rd)
        {
            if (rd!=null && rd.Source!=null && rd.Source.Length>0)
            {
                foreach (string source in rd.Source)
                {
                    AddRule(source, rd);
                }
            }
        }
        /// <summary>
        /// Appends to the list for reference, creating the list on first use, so each list keeps
        /// rules in the order they were indexed.
        /// </summary>
        private void AddRule(string reference, RuleDetails rd)
        {
            if (Rules.ContainsKey(reference))
            {
                Rules[reference].Add(rd);
            }
            else
            {
                List<UI_Engine.RuleDetails> mrList = new List<UI_Engine.RuleDetails>();
                mrList.Add(rd);
                Rules.Add(reference, mrList);
            }
        }
        /// <summary>
        /// Maps a rule element's name to its destination actions. Disable, blank, clear and set
        /// need a non-blank dest attribute, disableAll needs none, range needs both min and max,
        /// and actions gathers the results of its element children recursively. Any other name,
        /// including a condition element met inside actions, gives null, which the caller skips.
        /// </summary>
        private RuleDestination[] FindRuleDests(XmlNode ruleNode)
        {
            
            if (ruleNode !=null && ruleNode.NodeType == XmlNodeType.Element )
            {
                // dest is read once up front for the four single-target actions; a blank dest is
                // treated the same as a missing one.
                XmlAttribute destAttribute = ruleNode.Attributes == null ? null : ruleNode.Attributes["dest"];
                string destAttributeValue = destAttribute == null || String.IsNullOrWhiteSpace(destAttribute.Value) ? null : destAttribute.Value;
                switch (ruleNode.Name)
                {
                    case "disableAll":
                        // disableAll carries no RefId, so it sets no target id of its own.
                        return new RuleDestination[] {new RuleDestination { ActionType = ActionTypes.DISABLEALL }};

                    case "disable":
                        if (destAttributeValue != null)
                        {
                            return new RuleDestination[] {
                                new RuleDestination { ActionType = ActionTypes.DISABLE, RefId = destAttributeValue }
                            };
                        }
                        return null;

                    case "blank":
                        if (destAttributeValue != null)
                        {
                            return new RuleDestination[] {
                                new RuleDestination { ActionType = ActionTypes.BLANK, RefId = destAttributeValue }
                            };
                        }
                        return null;

                    case "clear":
                        if (destAttributeValue != null)
                        {
                            return new RuleDestination[] {
                                new RuleDestination { ActionType = ActionTypes.CLEAR, RefId = destAttributeValue }
                            };
                        }
                        return null;
                    case "set":
                        if (destAttributeValue != null)
                        {
                            return new RuleDestination[] {
                                new RuleDestination { ActionType = ActionTypes.SET, RefId = destAttributeValue }
                            };
                        }
                        return null;
                    case "range":
                        if (ruleNode.Attributes != null)
                        {
                            XmlAttribute minAttribute = ruleNode.Attributes["min"];
                            XmlAttribute maxAttribute = ruleNode.Attributes["max"];
                            if (minAttribute != null && maxAttribute != null
                                && !String.IsNullOrWhiteSpace(minAttribute.Value)
                                && !String.IsNullOrWhiteSpace(maxAttribute.Value))
                            {
                                // The maximum comes first and the minimum second, and indexRule
                                // derives Source in that same order.
                                return new RuleDestination[] {
                                    new RuleDestination { ActionType = ActionTypes.RANGE_MAX, RefId = maxAttribute.Value },
                                    new RuleDestination { ActionType = ActionTypes.RANGE_MIN, RefId = minAttribute.Value }
                                };
                            }
                        }
                        return null;
                    case "actions":
                        if (ruleNode.HasChildNodes)
                        {
                            List<RuleDestination> lstRuleDests = new List<RuleDestination>();
                            // Nested actions elements flatten into a single list in document
                            // order.
                            foreach (XmlNode childNode in ruleNode)
                                if (childNode.NodeType == XmlNodeType.Element)
                                {
                                    RuleDestination[] rDests = FindRuleDests(childNode);
                                    if (rDests!=null && rDests.Length>0)
                                    {
                                        lstRuleDests.AddRange(rDests);
                                    }
                                }
                            // The result may be an empty array when no child yields a destination;
                            // indexRules rejects any rule with zero destinations.
                            return lstRuleDests.ToArray();
                        }
                        return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first direct element child whose name is one of the condition operators
        /// below, compared case-sensitively, or null when there is none. Only direct children are
        /// examined.
        /// </summary>
        private XmlNode FindConditionNodeInRules(XmlNode ruleNode)
        {
            if (ruleNode != null && ruleNode.HasChildNodes)
            {
                foreach (XmlNode childNode in ruleNode.ChildNodes)
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        string conditionStr = childNode.Name;
                        if (conditionStr.Equals("and")
                            || conditionStr.Equals("or")
                            || conditionStr.Equals("not")

                            || conditionStr.Equals("is")
                            || conditionStr.Equals("isnot")

                            || conditionStr.Equals("isl")
                            || conditionStr.Equals("isle")

                            || conditionStr.Equals("isg")
                            || conditionStr.Equals("isge")

                            || conditionStr.Equals("isnull")
                            || conditionStr.Equals("isnotnull")

                            || conditionStr.Equals("startswith")
                            || conditionStr.Equals("endswith")
                            || conditionStr.Equals("contains")

                            )
                            return childNode;
                    }
            }
            return null;
        }
        /// <summary>
        /// Reads note elements under the user section into Notes, requiring a non-blank ref and a
        /// non-blank comment. For a repeated ref, the first note is kept and later ones are
        /// ignored.
        /// </summary>
        protected override void indexNotes()
        {
            if (UserNode != null && UserNode.HasChildNodes)
            {
                foreach (XmlNode childNode in UserNode)
                {
                    if (childNode.NodeType == XmlNodeType.Element
                        && String.Equals(childNode.Name, "note")
                        && childNode.Attributes != null)
                    {
                        XmlAttribute refAttribute = childNode.Attributes["ref"];
                        XmlAttribute commentAttribute = childNode.Attributes["comment"];
                        if (refAttribute != null && !String.IsNullOrWhiteSpace(refAttribute.Value)
                            && commentAttribute != null && !String.IsNullOrWhiteSpace(commentAttribute.Value))
                        {
                            if (!Notes.ContainsKey(refAttribute.Value))
                            {
                              Notes.Add(refAttribute.Value, commentAttribute.Value);
                            }
                        }
                    }
                }
            }
        }
    }
}
