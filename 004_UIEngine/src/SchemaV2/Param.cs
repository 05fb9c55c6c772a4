/*
 * Reads a V2 param element into the shared param model, and does so only when the base constructor
 * has resolved a type. Plain attributes set id, ref, label, value, range and length; date, time
 * and date-time types fall back to default formats, base64 keeps only a given format, and other
 * types have none. Union params collect their variants from the element their ref points to. Array
 * params collect default rows from "item" children, and from the referenced struct they collect
 * the unique member ids and the values a new row starts with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace UI_Engine.SchemaV2
{
    class Param : UI_Engine.Param
    {
        #region CommonUnionVariables for V2
        /// <summary>
        /// Keyed by each member's "ref" and holding that member's "id" attribute; it is set only
        /// for union params that have children.
        /// </summary>
        public Dictionary<string /*Variant ID*/, string /*Variant Label*/> possibleVariants;
        /// <summary>
        /// The element that the union's "ref" points to in the configuration's ids.
        /// </summary>
        public XmlNode unionCommonsNode;
        #endregion

        #region ArrayVariables
        // The implementation for an array will obtain the default values from within the param tag
        public List<ArrayItem> arrayDefaults = new List<ArrayItem>();
        /// <summary>
        /// Id of the param that ParamFromVariantRef finds for Ref; it stays null when there is no
        /// ref or no match.
        /// </summary>
        public readonly string structMemberId;
        #endregion // ArrayVariables

        internal Param(XmlNode paramNode, UI_Engine.Configuration config) : base(paramNode, config)
        {
            // Nothing is read when the base constructor could not resolve a type.
            if (Type != null)
            {
                XmlAttribute attribute;
                // Each attribute replaces the base value only when it is present and not blank.
                if ((attribute = paramNode.Attributes["id"])!=null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    this.Id = attribute.Value;
                }
                if ((attribute = paramNode.Attributes["ref"])!=null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    this.Ref = attribute.Value;
                }
                if ((attribute = paramNode.Attributes["label"])!=null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    this.Label = attribute.Value;
                }
                if ((attribute = paramNode.Attributes["value"])!=null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    this.Value = attribute.Value;
                }
                if ((attribute = paramNode.Attributes["min"])!=null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // Parsed with the invariant culture: the schema writes a dot decimal point.
                    _min = decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
                } 
                if ((attribute = paramNode.Attributes["max"]) != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    _max = decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
                }
                if ((attribute = paramNode.Attributes["maxLength"]) != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // Parsed with the current culture, unlike min and max.
                    this.MaxLength = int.Parse(attribute.Value);
                }
                if (Type == ParamType.DateParam) 
                {
                    attribute = paramNode.Attributes["format"];
                    if (attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        Format = AppConsts.DEFAULT_DATE_FORMAT;
                    else
                        this.Format = attribute.Value;
                }
                else if (Type == ParamType.TimeParam)
                {
                    attribute = paramNode.Attributes["format"];
                    if (attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        Format = AppConsts.DEFAULT_TIME_FORMAT;
                    else
                        this.Format = attribute.Value;
                }
                else if (Type == ParamType.DateTimeParam)
                {
                    attribute = paramNode.Attributes["format"];
                    if(attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        Format = AppConsts.DEFAULT_DATETIME_FORMAT;
                    else
                        this.Format = attribute.Value;
                }
                else if (Type == ParamType.Base64Param) 
                {
                    attribute = paramNode.Attributes["format"];
                    // A missing or blank format leaves the format set by the base constructor
                    // unchanged.
                    if(!(attribute == null || string.IsNullOrWhiteSpace(attribute.Value)))
                        this.Format = attribute.Value;
                }
                else 
                {
                    // Types other than date, time, date-time and base64 have no format.
                    this.Format = null;
                }
                if (Type == ParamType.UnionParam && paramNode.HasChildNodes)
                {
                    this.possibleVariants = new Dictionary<string, string>();
                    attribute = paramNode.Attributes["variant"];
                    if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                    {
                        this.DefaultVariant = attribute.Value;
                    }
                    var variants = new List<string> ();
                    // The "ref" attribute must name a known id, and the first child must carry a
                    // "value" attribute, since both are read directly.
                    unionCommonsNode = config.Ids[paramNode.Attributes["ref"].Value];
                    Value = paramNode.FirstChild.Attributes["value"].Value;
                    foreach (XmlNode commonNode in unionCommonsNode.ChildNodes)
                    {
                        if (commonNode.NodeType == XmlNodeType.Element && commonNode.Attributes != null)
                        {
                            var variantLabel = commonNode.Attributes["id"];
                            var variantRef = commonNode.Attributes["ref"];
                            // Only element members with a non-blank ref become variants; a
                            // repeated ref overwrites its label but is listed twice, so refs "a"
                            // and "b" give VariantRefs "a", "b".
                            if (variantRef != null && !string.IsNullOrWhiteSpace(variantRef.Value))
                            {
                                possibleVariants[variantRef.Value] = variantLabel.Value;
                                variants.Add(variantRef.Value);
                            }
                        }
                    }
                    // VariantRefs is set only when at least one variant was found.
                    if (variants.Count > 0)
                        VariantRefs = variants.ToArray();
                }
                if (Type == ParamType.ArrayParam && paramNode.HasChildNodes)
                {
                    if(Ref != null){
                        var param = config.Search.ParamFromVariantRef(Ref);
                        if(param!=null)
                            structMemberId =  param.Id;
                    }
                    // The struct definition whose children describe the members of a row.
                    XmlNode paramValueNode = config.Ids[paramNode.Attributes["ref"].Value];
                    var unique = new List<string>();
                    var newRowValues = new Dictionary<string, object>();
                    foreach (XmlNode node in paramNode.ChildNodes)
                    {
                        if (node.Name.Equals("item"))
                        {
                            ArrayItem arrayItem = new ArrayItem();
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                // Text and comment nodes have no attributes and are skipped.
                                if (child.Attributes == null)
                                    continue;
                                var id = child.Attributes["id"];
                                var val = child.Attributes["value"];
                                if (id != null && val != null)
                                    arrayItem.Add(config.ConstructBean(id.Value, val.Value));
                            }
                            arrayDefaults.Add(arrayItem);
                        }
                    }

                    foreach (XmlNode child in paramValueNode.ChildNodes)
                    {
                        if (child.Attributes == null)
                            continue;
                        XmlAttribute uniqueness = child.Attributes["unique"];
                        XmlAttribute val = child.Attributes["value"];
                        XmlAttribute variant = child.Attributes["variant"];
                        // Only the exact value "1" marks a member as unique.
                        if (uniqueness != null && uniqueness.Value.Equals("1"))
                        {
                            unique.Add(child.Attributes["id"].Value);
                        }
                        // A member with a direct value stores it, turned into an EnumValue for
                        // enum members, so value "2" becomes the pair of the label for 2 and the
                        // number 2; all other members store the raw string. An enum that cannot be
                        // found leaves the member out.
                        if (val != null)
                        {
                            switch (child.Name)
                            {
                                case DxuSchema.Enums:
                                    var dxuEnum = config.Search.DxuEnumFromId(child.Attributes["ref"].Value);
                                    if (dxuEnum != null)
                                    {
                                        newRowValues.Add(child.Attributes["id"].Value, new EnumValue(dxuEnum.GetValueLabel(long.Parse(val.Value)), long.Parse(val.Value)));
                                    }
                                    break;
                                default:
                                    // Two members with the same id make Dictionary.Add throw.
                                    newRowValues.Add(child.Attributes["id"].Value, val.Value);
                                    break;
                            }
                        }
                        else if (variant != null && child.HasChildNodes)
                        {
                            // Only the first child of a variant member is read, and its value is
                            // wrapped in a UnionObject under the member's variant.
                            XmlNode variantNode = child.FirstChild;
                            XmlAttribute variantValue = variantNode.Attributes["value"];
                            if (variantValue != null)
                            {
                                switch (variantNode.Name)
                                {
                                    case DxuSchema.Enums:
                                        var dxuEnum = config.Search.DxuEnumFromId(variantNode.Attributes["ref"].Value);
                                        newRowValues.Add(child.Attributes["id"].Value, new UnionObject(variant.Value, new EnumValue(dxuEnum.GetValueLabel(long.Parse(variantValue.Value)), long.Parse(variantValue.Value))));
                                        break;
                                    default:
                                        newRowValues.Add(child.Attributes["id"].Value, new UnionObject(variant.Value, variantValue.Value));
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A member with neither a value nor a variant with children makes the
                            // whole param invalid.
                            throw new InvalidXmlException(string.Format("New Row value in struct {0} does not have a value for {1}.", Id, child.Attributes["id"].Value));
                        }
                    }
                    // Unique refs and new-row values are set only when non-empty, so otherwise the
                    // base values stay.
                    if (unique.Count > 0)
                        UniqueRefs = unique.ToArray();
                    if (newRowValues.Keys.Count > 0)
                        NewSetValues = newRowValues;
                    ArrayValueNode = paramNode;
                }
            }
        }
    }
}
