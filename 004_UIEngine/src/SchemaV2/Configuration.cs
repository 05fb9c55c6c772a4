/*
 * Turns a schema V2 configuration XML tree into the lookup tables the engine works from: ids to
 * nodes, shared enums and structs, params, value beans, rules keyed by source reference, and
 * notes. indexNodes first picks out the top-level sections, indexIds records every id attribute in
 * the tree, and the commons, params, values and notes passes then read from those sections.
 * GetObservableValue converts a value element into a typed observable bean, and both array rows
 * and indexValues go through it. Order matters: a value needs its param already in Params or
 * conversion throws, and sharedRef lookups need Ids filled first. indexRule builds the details for
 * one rule node, and AddRule files them under each source reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using System.Security.Cryptography;

namespace UI_Engine.SchemaV2
{
    /// <summary>
    /// Overrides fill the inherited Ids, Params, Commons, Values, Rules and Notes tables from V2
    /// element names.
    /// </summary>
    public class Configuration : UI_Engine.Configuration
    {
        /// <summary>
        /// Factory for the V2 Param and RuleDetails objects created while indexing; a separate
        /// instance from the one passed to the base constructor.
        /// </summary>
        private readonly UI_Engine.DxuSchema schema = new DxuSchema();

        internal Dictionary<string, Page> pages = new Dictionary<string, Page>();

        /// <summary>
        /// Parses from a document and its configuration node, giving the base class a new V2
        /// schema.
        /// </summary>
        public Configuration(XmlDocument doc, XmlNode configNode) : base(doc, configNode, new DxuSchema()) { }

        public Configuration(UI_Engine.Configuration config) : base(config) { }

        /// <summary>
        /// Builds a typed bean for refId from a raw value, choosing the bean class from the
        /// referenced param's type and parsing value.ToString() where the type is numeric. For
        /// example, an IntegerParam with value "42" yields ObservableInteger 42, and a StringParam
        /// keeps the text as is. A missing param, a param without a type, an array param or an
        /// unparsable bool yields null; an unknown type throws.
        /// </summary>
        internal override Bean ConstructBean(string refId, Object value)
        {
            UI_Engine.Param refParam = Search.ParamFromId(refId);
            if (refParam == null || refParam.Type == null)
                return null;
            switch (refParam.Type)
            {
                case ParamType.BoolParam:
                    // Only the bool parse is guarded: a FormatException is logged and turned into
                    // null, while the numeric Parse calls below let their exceptions reach the
                    // caller.
                    try
                    {
                        return new ObservableBoolean(refParam, Utility.ParseBool(value.ToString(), false));
                    }
                    catch (FormatException fe)
                    {
                        Console.WriteLine("Found format Excetpion with refid: " + refId + "and value " + value);
                        return null;
                    }
                case ParamType.StringParam:
                    return new ObservableString(refParam, value.ToString());
                // BinHex, IP address, Pwd2 and SHA512 password values are all held as plain
                // strings, with no format check here.
                case ParamType.BinHexParam:
                    return new ObservableString(refParam, value.ToString());
                case ParamType.IpAddressParam:
                    return new ObservableString(refParam, value.ToString());
                case ParamType.Pwd2Param:
                    return new ObservableString(refParam, value.ToString());
                case ParamType.SHA512PasswordParam:
                    return new ObservableString(refParam, value.ToString());
                case ParamType.IntegerParam:
                    // These Parse calls use the current culture, so decimal separators in float
                    // and double text follow it; int or long text out of range, such as 3000000000
                    // for an int, throws OverflowException.
                    return new ObservableInteger(refParam, int.Parse(value.ToString()));
                case ParamType.LongParam:
                    return new ObservableLong(refParam, long.Parse(value.ToString()));
                case ParamType.FloatParam:
                    return new ObservableFloat(refParam, float.Parse(value.ToString()));
                case ParamType.DoubleParam:
                    return new ObservableDouble(refParam, double.Parse(value.ToString()));
                case ParamType.EnumsParam:
                    // The as cast gives null for anything that is not already an EnumValue, and
                    // the same object fills both value arguments.
                    return new ObservableBean<EnumValue>(refParam, value as EnumValue, value as EnumValue);
                case ParamType.UnionParam:
                    // A ready UnionObject is used as is; any other value is wrapped with the
                    // param's DefaultVariant, e.g. 5 becomes a UnionObject of DefaultVariant and
                    // 5, built twice so the two arguments are distinct objects.
                    if (value is UnionObject)
                        return new ObservableBean<UnionObject>(refParam, value as UnionObject, value as UnionObject);
                    else
                        return new ObservableBean<UnionObject>(refParam,
                            new UnionObject(refParam.DefaultVariant, value), new UnionObject(refParam.DefaultVariant, value));
                case ParamType.ArrayParam:
                    // No bean for arrays here; array beans are built from XML in
                    // GetObservableValue.
                    return null;
                default:
                    throw new InvalidXmlException("Unknown Param type: " + refParam.Type);
            }
        }

        /// <summary>
        /// Collects the rows of an array element: only a node named array with children is read,
        /// and each element child named item with children becomes a row through GetArrayItem. Rows
        /// that come back null are dropped, so an array of three items where one holds an enum
        /// value with no label gives two rows. Any other input gives an empty ArrayElement, never
        /// null.
        /// </summary>
        internal override ArrayElement GetArrayItems(XmlNode arrayNode)
        {
            var arrayItems = new ArrayElement();
            if (arrayNode != null && string.Equals(arrayNode.Name, "array") && arrayNode.HasChildNodes)
            {
                arrayItems.AddRange(from childNode in arrayNode.Cast<XmlNode>() 
                                    where (childNode.NodeType == XmlNodeType.Element && string.Equals(childNode.Name, "item") && childNode.HasChildNodes) 
                                    select GetArrayItem(childNode) into item 
                                    where item != null select item);
            }
            return arrayItems;
        }

        /// <summary>
        /// Builds one row by the same steps as GetArrayItem: each element child becomes a bean
        /// through GetObservableValue, and non-element children such as whitespace or comments are
        /// skipped.
        /// </summary>
        internal override ArrayItem GetArrayItemFromUnion(XmlNode itemNode)
        {
            var arrayItem = new ArrayItem();
            if (itemNode.NodeType == XmlNodeType.Element && string.Equals(itemNode.Name, "item") && itemNode.HasChildNodes)
            {
                foreach (XmlNode valueNode in itemNode.ChildNodes)
                {
                    if (valueNode.NodeType == XmlNodeType.Element)
                    {
                        // One child that converts to null discards the whole row rather than
                        // leaving a shorter one; exceptions from GetObservableValue, such as an
                        // unknown ref, pass through.
                        Bean observableValue = GetObservableValue(valueNode);
                        if (observableValue == null)
                            return null;
                        arrayItem.Add(observableValue);
                    }
                }
            }
            // A node that is not a non-empty item, or an item with no element children, reports
            // null instead of a zero-length row.
            return (arrayItem.Count > 0) ? arrayItem : null;
        }

        internal override ArrayItem GetArrayItem(XmlNode itemNode)
        {
            var arrayItem = new ArrayItem();
            if (itemNode.NodeType == XmlNodeType.Element && string.Equals(itemNode.Name, "item") && itemNode.HasChildNodes)
            {
                foreach (XmlNode valueNode in itemNode.ChildNodes)
                {
                    if (valueNode.NodeType == XmlNodeType.Element)
                    {
                        // A single child that converts to null, for example one without a ref
                        // attribute, makes the whole row null, which GetArrayItems then drops.
                        Bean observableValue = GetObservableValue(valueNode);
                        if (observableValue == null)
                            return null;
                        arrayItem.Add(observableValue);
                    }
                }
            }
            return (arrayItem.Count > 0) ? arrayItem : null;
        }

        /// <summary>
        /// Assigns through the indexer, so a second note for the same id overwrites the first where
        /// a Dictionary Add would reject the duplicate key.
        /// </summary>
        internal override void AddOrEditNote(string id, string comment)
        {
            Notes[id] = comment;
        }

        #region indexNodes
        /// <summary>
        /// Records the top-level section nodes by element name. Non-element children and unknown
        /// names are ignored, and if a name appears twice the later node replaces the earlier one.
        /// </summary>
        protected override void indexNodes(XmlNode configNode)
        {
            foreach (XmlNode node in configNode.ChildNodes)
            {
                if (node != null && node.NodeType == XmlNodeType.Element)
                
                    switch (node.Name)
                    {
                        case "deviceInfo":
                            this.DeviceInfoNode = node;
                            break;
                        case "commons":
                            this.CommonNode = node;
                            break;
                        case "params":
                            this.ParamNode = node;
                            break;
                        case "messages":
                            this.MessageNode = node;
                            break;
                        case "rules":
                            this.RuleNode = node;
                            break;
                        case "views":
                            this.ViewNode = node;
                            break;
                        case "values":
                            this.ValueNode = node;
                            break;
                        case "user":
                            this.UserNode = node;
                            break;
                    }
            }
        }
        #endregion
        
        #region indexIds
        /// <summary>
        /// Walks the whole tree depth first and maps every non-blank id attribute to its node,
        /// nested ones included, so ids must be unique across the document: a repeat throws
        /// InvalidXmlException. Non-element nodes have a null attributes collection and are skipped
        /// for ids.
        /// </summary>
        protected override void indexIds(XmlNode node)
        {
            if (node != null)
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute idAttribute = node.Attributes["id"];
                    if (idAttribute != null && !string.IsNullOrWhiteSpace(idAttribute.Value))
                    {
                        if (this.Ids.ContainsKey(idAttribute.Value))
                            throw new InvalidXmlException("Duplicate id: " + idAttribute.Value);
                        this.Ids.Add(idAttribute.Value, node);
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
        /// Only shared elements directly under commons become enums; structs and unions are handled
        /// by indexStructInCommons.
        /// </summary>
        protected override void indexSharedInCommons()
        {
            if (this.CommonNode != null && this.CommonNode.HasChildNodes)
            {
                foreach (XmlNode node in this.CommonNode)
                {
                    if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "shared"))
                        this.AddSharedEnum(node);
                }
            }
        }

        /// <summary>
        /// Builds one shared enum. If its first element child is an enumRange, the labels under it
        /// are numbered consecutively from the range start: a start of 10 with labels A, B and C
        /// gives A=10, B=11, C=12. Otherwise the explicit enum and sharedRef children are read by
        /// AddEnumItems.
        /// </summary>
        private void AddSharedEnum(XmlNode sharedNode)
        {
            if (sharedNode != null && sharedNode.HasChildNodes)
            {
                DxuEnum enumList = new DxuEnum(sharedNode.Attributes["id"].Value, this);
                if (HasEnumRage(sharedNode))
                {
                    long nextValue = GetStartEnumRange(sharedNode);

                    // Each label takes the current nextValue and then raises it by one, so the
                    // order in the XML fixes the numbers.
                    foreach (XmlNode e in sharedNode.ChildNodes[0].ChildNodes)
                    {
                        enumList.Add(new DxuEnumElement(e.Attributes["label"].Value, nextValue++));
                    }
                }
                else
                    AddEnumItems(sharedNode, ref enumList);


                // An enum without a non-blank id or with no elements is not registered in Commons.
                if (!string.IsNullOrWhiteSpace(enumList.Id) && enumList.Get.Length > 0)
                    this.Commons.Add(enumList.Id, enumList);
            }
        }

        /// <summary>
        /// Appends the elements under parent to enumList: an enum child adds its label with its
        /// value parsed as a long, and a sharedRef child pulls in, recursively, every item under
        /// the node its ref names in Ids. For example, a list with one enum of value 1 and a
        /// sharedRef to a list holding 2 and 3 ends up with 1, 2 and 3 in that order.
        /// </summary>
        private void AddEnumItems(XmlNode parent, ref DxuEnum enumList)
        {
            foreach (XmlNode enumNode in parent.ChildNodes)
            {
                if (enumNode.NodeType == XmlNodeType.Element && string.Equals(enumNode.Name, "enum"))
                {
                    string enumLabel = enumNode.Attributes["label"].Value;
                    long enumValue = long.Parse(enumNode.Attributes["value"].Value);
                    enumList.Add(new DxuEnumElement(enumLabel, enumValue));
                }
                else if (enumNode.NodeType == XmlNodeType.Element && string.Equals(enumNode.Name, "sharedRef"))
                {
                    // The referenced id must already be in Ids, so indexIds has to run before
                    // commons are indexed.
                    this.AddEnumItems(this.Ids[enumNode.Attributes["ref"].Value], ref enumList);
                }
            }
        }

        /// <summary>
        /// Decides by the first element child only: true when it is named enumRange, false when it
        /// is anything else or there are no element children.
        /// </summary>
        public bool HasEnumRage(XmlNode sharedNode)
        {
            if (sharedNode != null && sharedNode.HasChildNodes)
            {
                foreach (XmlNode node in sharedNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                        return string.Equals(node.Name, "enumRange");
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the value attribute of every element child in turn, so the last one wins; with a
        /// lone enumRange child that is the range start. int.TryParse sets result to 0 when the
        /// text does not parse, so a non-numeric start counts from 0.
        /// </summary>
        private int GetStartEnumRange(XmlNode sharedNode)
        {
            int result = 0;
            if (sharedNode != null && sharedNode.HasChildNodes)
            {
                foreach (XmlNode childNode in sharedNode.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        int.TryParse(childNode.Attributes["value"].Value, out result);
                    }
                }
            }
            return result;
        }
        #endregion
        
        #region indexStructInCommons
        /// <summary>
        /// Indexes struct and union elements directly under commons; other children are ignored.
        /// </summary>
        protected override void indexStructInCommons()
        {
            if (this.CommonNode != null && this.CommonNode.HasChildNodes)
            {
                foreach (XmlNode node in this.CommonNode)
                {
                    if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "struct"))
                        this.AddSharedStruct(node);
                    else if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "union"))
                        this.AddSharedUnion(node);
                }
            }
        }
        
        /// <summary>
        /// Registers each child of a shared union as a param in Params when its id is non-blank;
        /// nothing is added to Commons here.
        /// </summary>
        private void AddSharedUnion(XmlNode sharedNode)
        {
            string id = sharedNode.Attributes["id"].Value;
            foreach (XmlNode node in sharedNode)
            {
                UI_Engine.Param param = this.schema.GetParam(node, this);
                if (!string.IsNullOrWhiteSpace(param.Id))
                    this.Params.Add(param.Id, param);
            }
        }
        
        /// <summary>
        /// Gathers the struct's member params into a DxuStruct and also registers each one in
        /// Params, so values can reference a member id directly; the struct itself goes into
        /// Commons under its id. Members with blank ids are left out of both.
        /// </summary>
        private void AddSharedStruct(XmlNode sharedNode)
        {
            if (sharedNode != null && sharedNode.HasChildNodes)
            {
                DxuStruct dxuStruct = new DxuStruct(sharedNode.Attributes["id"].Value);
                foreach (XmlNode node in sharedNode)
                {
                    UI_Engine.Param param = this.schema.GetParam(node, this);
                    if (!string.IsNullOrWhiteSpace(param.Id))
                    {
                        dxuStruct.Add(param);
                        this.Params.Add(param.Id, param);
                    }
                }
                this.Commons.Add(dxuStruct.Id, dxuStruct);
            }
        }
        #endregion

        #region indexParams
        /// <summary>
        /// Adds each top-level param under the node's id attribute. Ids already in Params, such as
        /// members registered from commons structs or unions, are skipped, so whichever definition
        /// was registered first stays.
        /// </summary>
        protected override void indexParams()
        {
            if (this.ParamNode != null && this.ParamNode.HasChildNodes)
            {
                foreach (XmlNode node in this.ParamNode.ChildNodes)
                {
                    UI_Engine.Param param = this.schema.GetParam(node, this);
                    if (!string.IsNullOrWhiteSpace(param.Id) && !this.Params.ContainsKey(param.Id))
                        this.Params.Add(node.Attributes["id"].Value, param);
                }
            }
        }
        #endregion

        #region indexValues
        /// <summary>
        /// Converts each value element and stores the first bean seen for each RefId. The query is
        /// lazy, so its ContainsKey filter runs while the loop adds, and a second value for the
        /// same ref is filtered out instead of reaching Add; materialising the query first would
        /// let duplicates through to Add.
        /// </summary>
        protected override void indexValues()
        {
            if (this.ValueNode != null && this.ValueNode.HasChildNodes)
            {
                IEnumerable<Bean> mrBeans = from childNode in this.ValueNode.Cast<XmlNode>() 
                select GetObservableValue(childNode) into mrBean
                where mrBean != null && !this.Values.ContainsKey(mrBean.RefId) select mrBean;
                foreach (Bean mrBean in mrBeans)
                {
                    this.Values.Add(mrBean.RefId, mrBean);
                }
            }
        }

        /// <summary>
        /// Converts one value element into a typed bean. It returns null for non-elements and for
        /// nodes with no ref, and throws when the ref names no param, when the element name does
        /// not match the param's type, or when the name is unknown. Beans are built from the value
        /// attribute, and array, enum and union values may also come back null when their content
        /// does not resolve.
        /// </summary>
        private Bean GetObservableValue(XmlNode valueNode)
        {
            if (valueNode.NodeType != XmlNodeType.Element || valueNode.Attributes == null || valueNode.Attributes.Count <= 0)
                return null;
            XmlAttribute refAttribute = valueNode.Attributes["ref"];
            if (refAttribute == null || string.IsNullOrWhiteSpace(refAttribute.Value))
                return null;
            string refId = refAttribute.Value;
            if (string.IsNullOrWhiteSpace(refId))
                throw new InvalidXmlException(string.Format("Reference cannot be null for value tag: {0}", valueNode.Name));
            // Refs are looked up only in Params, so the param must be indexed from params or
            // commons before values are.
            if (this.Params.ContainsKey(refId))
            {
                UI_Engine.Param refParam = this.Params[refId];
                switch (valueNode.Name)
                {
                    #region bool

                    case DxuSchema.Bool:
                        // Each case first checks the element name against the param's type; a bool
                        // element that references an IntegerParam, for instance, throws rather
                        // than converting.
                        if (refParam.Type != ParamType.BoolParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("Bool value must reference BoolParam. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValueBool = valueNode.Attributes["value"];
                        Utility.ParseBool(attrValueBool.Value);
                        return new ObservableBoolean(refParam, Utility.ParseBool(attrValueBool.Value));

                    #endregion

                    #region string

                    case DxuSchema.String:
                        if (refParam.Type != UI_Engine.ParamType.StringParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("String value must reference StringParam. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValueString = valueNode.Attributes["value"];
                        // Only the string case reports a missing value attribute with its own
                        // message naming the ref.
                        if (attrValueString == null)
                        {
                            throw new InvalidXmlException("Value attribute is missing for id " + refId);
                        }
                        return new ObservableString(refParam, attrValueString.Value);

                    #endregion
                    
                    #region ipAddr
                    case DxuSchema.IpAddr:
                        if (refParam.Type != UI_Engine.ParamType.IpAddressParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("IpAddress value must reference IpAddressParam. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValueIpAddr = valueNode.Attributes["value"];
                        // IP address text is stored as given; no address format is checked here.
                        return new ObservableString(refParam, attrValueIpAddr.Value);

                    #endregion

                    #region pwd2
                    case DxuSchema.Pwd2:
                        if (refParam.Type != UI_Engine.ParamType.Pwd2Param)
                        {
                            throw new InvalidXmlException(
                                string.Format("Pwd2 value must reference Pwd2Param. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValuePwd2 = valueNode.Attributes["value"];
                        return new ObservableString(refParam, attrValuePwd2.Value);

                    #endregion
                    
                    #region SHA512
                    case DxuSchema.SHA512:
                        if (refParam.Type != UI_Engine.ParamType.SHA512PasswordParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("SHA512Password value must reference SHA512PasswordParam. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValueSHA512 = valueNode.Attributes["value"];
                        return new ObservableString(refParam, attrValueSHA512.Value);

                    #endregion
                    
                    #region integer

                    case DxuSchema.Integer:
                        if (refParam.Type != UI_Engine.ParamType.IntegerParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("Integer value must reference IntegerParam. Found: {0}", refParam.Type));
                        }
                        XmlAttribute attrValueInteger = valueNode.Attributes["value"];
                        // Parsed with int.Parse, so non-numeric or out-of-range text throws.
                        return new ObservableInteger(refParam, int.Parse(attrValueInteger.Value));

                    #endregion
                    
                    #region enums

                    case DxuSchema.Enums:
                        if (refParam.Type != UI_Engine.ParamType.EnumsParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("Enums value must reference EnumsParam. Found: {0}", refParam.Type));
                        }
                        // The enum is looked up by the param's own id. Without a known enum the
                        // value takes an empty label.
                        DxuEnum refEnums = Search.DxuEnumFromId(refId);
                        XmlAttribute attrValueEnums = valueNode.Attributes["value"];
                        // For an enum mapping 1 to On, a value of 1 yields an EnumValue of On and
                        // 1, while 7 yields a null label.
                        string enumLabel = refEnums == null ? null : refEnums.GetValueLabel(long.Parse(attrValueEnums.Value));
                        // A value with no matching label in a known enum makes the whole value
                        // null, so it is dropped from Values.
                        return (refEnums != null && string.IsNullOrWhiteSpace(enumLabel)) ? null : 
                            (refEnums != null ? 
                            new ObservableBean<EnumValue>(refParam, new EnumValue(enumLabel, long.Parse(attrValueEnums.Value)), new EnumValue(enumLabel, long.Parse(attrValueEnums.Value))) :
                            new ObservableBean<EnumValue>(refParam, new EnumValue("", long.Parse(attrValueEnums.Value)), new EnumValue("", long.Parse(attrValueEnums.Value))));

                    #endregion
                    
                    #region union

                    case DxuSchema.Union:
                        if (refParam.Type != ParamType.UnionParam)
                        {
                            throw new InvalidXmlException(
                                string.Format("Union value must reference UnionParam. Found: {0}", refParam.Type));
                        }
                        // The variant attribute text is stored in the UnionObject next to the
                        // value read from the single child.
                        XmlAttribute attrValueVariant = valueNode.Attributes["variant"];
                        // ChildNodes counts every node kind, so exactly one child node is
                        // accepted; any other count falls through to the schema-mismatch throw
                        // below.
                        if (valueNode.HasChildNodes && valueNode.ChildNodes.Count == 1)
                        {
                            XmlNode valueChildNode = valueNode.FirstChild;
                            XmlAttribute attrValuePrimitive = valueChildNode.Attributes["value"];
                            XmlAttribute attrValueRef = valueChildNode.Attributes["ref"];
                            switch (valueChildNode.Name)
                            {
                                // An enum child names its enum through its own ref; the number
                                // must map to a label there, otherwise the value is null, and an
                                // enum that cannot be found throws.
                                case DxuSchema.Enums:
                                    DxuEnum refEnum = Search.DxuEnumFromId(attrValueRef.Value);
                                    if (refEnum != null)
                                    {
                                        string label = refEnum.GetValueLabel(long.Parse(attrValuePrimitive.Value));
                                        if (string.IsNullOrWhiteSpace(label))
                                            return null;
                                        EnumValue enumValue = new EnumValue(label, long.Parse(attrValuePrimitive.Value));
                                        return new ObservableBean<UnionObject>(refParam,
                                            new UnionObject(attrValueVariant.Value, enumValue), 
                                            new UnionObject(attrValueVariant.Value, enumValue));
                                    }
                                    throw
                                        new InvalidXmlException("Xml malformed. Unable to find enumeration with reference id " +
                                                                attrValueRef.Value);
                                // Any other child keeps its value attribute as raw text, so a
                                // child holding 5 stores the string "5" with the variant, not a
                                // number.
                                default:
                                    return new ObservableBean<UnionObject>(refParam,
                                        new UnionObject(attrValueVariant.Value, attrValuePrimitive.Value),
                                        new UnionObject(attrValueVariant.Value, attrValuePrimitive.Value));
                            }
                        }
                        throw new InvalidXmlException("The XML does not match the DXU XML Schema");

                    #endregion
                    case DxuSchema.Array:
                        {
                            if (refParam.Type != ParamType.ArrayParam)
                            {
                                throw new InvalidXmlException(
                                    string.Format("Array value must reference ArrayParam. Found: {0}", refParam.Type));
                            }
                            // refArrayItems, the factory rows, are the default items declared
                            // in the param.
                            ArrayElement arrayItems = GetArrayItems(valueNode);
                            ArrayElement refArrayItems = new ArrayElement();
                            refArrayItems.AddRange(((Param)refParam).arrayDefaults);

                            // An array with no usable rows gives null, so indexValues leaves it
                            // out of Values.
                            if (arrayItems.Count == 0)
                                return null;

                            if (refParam is Param)
                            {
                                //Essential for searching whether an array element is part of a struct or not
                                var arrayParam = refParam as Param;
                                // When the array param is a struct member and the struct maps this
                                // param's Ref to a variant, the value is stored on the struct
                                // member instead: ConstructBean receives only the first row
                                // wrapped in a UnionObject of that variant, and if that member is
                                // a UnionParam its branch keeps the ready UnionObject as is.
                                if (arrayParam.structMemberId != null)
                                {
                                    var structParam = Search.ParamFromId(arrayParam.structMemberId) as Param;
                                    if (structParam != null && structParam.possibleVariants.ContainsKey(refParam.Ref))
                                    {
                                        var unionVarient = structParam.possibleVariants[refParam.Ref];
                                        return ConstructBean(arrayParam.structMemberId, new UnionObject(unionVarient, arrayItems[0]));
                                    }
                                }
                            }

                            // Otherwise the bean holds the parsed rows, the param's default rows
                            // and the param's UniqueRefs.
                            return new ObservableArray(refParam, arrayItems, refArrayItems, refParam.UniqueRefs);
                        }
                    default:
                        throw new InvalidXmlException("Unknown value node: " + valueNode.Name);
                }
            }
            else
                throw new InvalidXmlException("No Param found for value reference " + refId);
        }
        #endregion
        
        #region indexRules
        /// <summary>
        /// Empty override: in this class Rules is filled only through AddRule.
        /// </summary>
        protected override void indexRules() { }
        
        /// <summary>
        /// Builds rule details for one rule element from a fresh RuleDetails taken from the schema.
        /// With a cond attribute, the condition is stored, IndexSources runs, and destinations are
        /// looked up only when at least one source results. Without one, only limitMax and limitMin
        /// nodes that yield destinations get filled in; any other node without a condition comes
        /// back with nothing set. Example: a disable node with a cond and dest p1 gives
        /// hasCondition true and one DISABLE destination for p1.
        /// </summary>
        internal RuleDetails indexRule(XmlNode ruleNode)
        {
            if (ruleNode == null || ruleNode.NodeType != XmlNodeType.Element)
                return null;
            RuleDetails ruleDetails = schema.GetRuleDetails() as RuleDetails;
            string condition = FindConditionNodeInRules(ruleNode);
            if (string.IsNullOrWhiteSpace(condition))
            {
                if (!string.Equals(ruleNode.Name, "limitMax") && !string.Equals(ruleNode.Name, "limitMin"))
                    return ruleDetails;
                RuleDestination[] ruleDests = this.FindRuleDests(ruleNode);
                if (ruleDests == null || ruleDests.Length == 0)
                    return ruleDetails;
                ruleDetails.RuleNode = ruleNode;
                ruleDetails.Condition = null;
                ruleDetails.hasCondition = false;
                ruleDetails.RuleDests = ruleDests;
                ruleDetails.IndexSources();
            }
            else
            {
                ruleDetails.RuleNode = ruleNode;
                ruleDetails.Condition = condition;
                ruleDetails.hasCondition = true;
                ruleDetails.IndexSources();
                // A condition that yields no sources stops here, leaving RuleDests unset.
                if (ruleDetails.Source == null || ruleDetails.Source.Length == 0)
                    return ruleDetails;
                ruleDetails.RuleDests = this.FindRuleDests(ruleNode);
            }
            return ruleDetails;
        }

        /// <summary>
        /// Files the same RuleDetails under each of its source references, so it can be found from
        /// any of them; details with no sources are not filed.
        /// </summary>
        internal void AddRule(RuleDetails rd)
        {
            if (rd != null && rd.Source != null && rd.Source.Length > 0)
            {
                foreach (string s in rd.Source)
                {
                    AddRule(s, rd);
                }
            }
        }

        /// <summary>
        /// Appends to the list for reference, creating it on first use. Nothing checks for repeats,
        /// so filing the same details twice lists them twice.
        /// </summary>
        internal void AddRule(string reference, RuleDetails rd)
        {
             if (Rules.ContainsKey(reference))
                Rules[reference].Add(rd);
            else
            {
                List<UI_Engine.RuleDetails> ruleList = new List<UI_Engine.RuleDetails>();
                ruleList.Add(rd);
                Rules.Add(reference, ruleList);
            }
        }

        /// <summary>
        /// Maps an action element to its destinations. A blank dest counts as missing: disable,
        /// blank, clear and set then return null, while limitMax, limitMin and select still return
        /// a destination with a null RefId, since an element's attribute collection is never null.
        /// disableAll needs no dest, and unknown names give null.
        /// </summary>
        private RuleDestination[] FindRuleDests(XmlNode ruleNode)
        {
            if (ruleNode != null && ruleNode.NodeType == XmlNodeType.Element)
            {
                XmlAttribute attribute = (ruleNode.Attributes == null) ? null : ruleNode.Attributes["dest"];
                string refAttribute = (attribute == null || string.IsNullOrWhiteSpace(attribute.Value)) ? null : attribute.Value;
                switch (ruleNode.Name)
                {
                    case "disableAll":
                        return new RuleDestination[]
                        {
                            new RuleDestination
                            {
                                ActionType = ActionTypes.DISABLEALL,
                                RuleNode = ruleNode
                            }
                        };
                    case "disable":
                        if (refAttribute != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.DISABLE,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    case "blank":
                        if (refAttribute != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.BLANK,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    case "clear":
                        if (refAttribute != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.CLEAR,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    case "set":
                        if (refAttribute != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.SET,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    case "limitMax":
                        if (ruleNode.Attributes != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.RANGE_MAX,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    case "limitMin":
                        if (ruleNode.Attributes != null)
                        {
                            return new RuleDestination[]
                            {
                                new RuleDestination
                                {
                                    ActionType = ActionTypes.RANGE_MIN,
                                    RefId = refAttribute,
                                    RuleNode = ruleNode
                                }
                            };
                        }
                        return null;
                    // Flattens the destinations of every element child, recursing into nested
                    // actions; children that yield null are dropped, so a disable with dest a plus
                    // a set with no dest gives one destination. An actions node whose children
                    // give nothing returns an empty array, not null.
                    case "actions":
                        if (ruleNode.HasChildNodes)
                        {
                            List<RuleDestination> ruleDestinationList = new List<RuleDestination>();
                            foreach (XmlNode actionNode in ruleNode)
                            {
                                if (actionNode.NodeType == XmlNodeType.Element)
                                {
                                    RuleDestination[] ruledest = FindRuleDests(actionNode);
                                    if (ruledest != null && ruledest.Length > 0)
                                        ruleDestinationList.AddRange(ruledest);
                                }
                            }
                            return ruleDestinationList.ToArray();
                        }
                        else
                            return null;
                    case "select":
                        if (ruleNode.Attributes != null)
                        {
                            return new RuleDestination[]
                                {
                                    new RuleDestination
                                        {
                                            ActionType = ActionTypes.SELECT,
                                            RefId = refAttribute,
                                            RuleNode=ruleNode
                                        }
                                };
                        }
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cond attribute text, empty text included; indexRule treats blank text as no
        /// condition.
        /// </summary>
        private string FindConditionNodeInRules(XmlNode ruleNode)
        {
            if (ruleNode != null && ruleNode.NodeType == XmlNodeType.Element)
            {
                XmlAttribute att = ruleNode.Attributes["cond"];
                if (att != null)
                    return att.Value;
            }
            return null;
        }
        #endregion

        #region indexNotes
        /// <summary>
        /// Reads note elements under user that carry both ref and comment; a later note for the
        /// same ref replaces an earlier one through AddOrEditNote.
        /// </summary>
        protected override void indexNotes()
        {
            if (this.UserNode == null)
                return;
            foreach (XmlNode node in this.UserNode)
            {
                if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "note") && node.Attributes["ref"] != null && node.Attributes["comment"] != null)
                    AddOrEditNote(node.Attributes["ref"].Value, node.Attributes["comment"].Value);
            }
        }
        #endregion
    }
}
