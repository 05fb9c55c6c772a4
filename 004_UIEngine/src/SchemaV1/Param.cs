/*
 * Reads the V1 attributes of one parameter element on top of what the base Param constructor sets.
 * These are the identity (id, ref, label, value), numeric limits, a rule link through "equal",
 * length and display format. For union and array parameters it also reads the variant, uniqueness,
 * new-row defaults and array value data held in child elements. An attribute that is absent or
 * blank leaves its property as the base constructor set it. Format is the exception, since it is
 * reassigned for every type. The "equal" attribute also registers this param in the shared Search
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace UI_Engine.SchemaV1
{
    internal class Param : global::UI_Engine.Param
    {
        #region Constructors

        internal Param(XmlNode paramNode, global::UI_Engine.Configuration config)
            : base(paramNode, config)
        {
            // Check if we need to auto-hide this column. Useful for union. If the user sets it to true
            // then we hide it.
            if (paramNode.Attributes != null && paramNode.Attributes["hideColumn"] != null)
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException on anything else.
                HideColumn = Convert.ToBoolean(paramNode.Attributes["hideColumn"].Value);
            }
            // The remaining attributes are read only when Type has a value; otherwise the param
            // keeps the base constructor's settings.
            if (Type.HasValue)
            {
                XmlAttribute attribute = paramNode.Attributes["id"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // Id is set before the "equal" handling below, which records it in the Search
                    // map.
                    Id = attribute.Value;
                }

                attribute = paramNode.Attributes["ref"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    Ref = attribute.Value;
                }

                attribute = paramNode.Attributes["label"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    Label = attribute.Value;
                }

                attribute = paramNode.Attributes["value"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // Value stays the raw attribute text here; this constructor does no conversion
                    // to the param's type.
                    Value = attribute.Value;
                }

                attribute = paramNode.Attributes["min"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // Parsed with the invariant culture: the file writes a dot decimal point.
                    _min = decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
                }
                attribute = paramNode.Attributes["max"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // A value that is not a valid decimal throws FormatException, which stops the
                    // building of this param.
                    _max = decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
                }

                attribute = paramNode.Attributes["equal"];
                // Unlike the other attributes, this check uses IsNullOrEmpty, so a whitespace-only
                // "equal" value is still registered.
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    ValueEquals = attribute.Value;
                    // The boolean list gains an entry for every param that names this reference,
                    // duplicates included. The map keeps only the first param's Id for each
                    // reference.
                    Search.ReferencedObservableBooleanList.Add(ValueEquals);
                    if (!Search.ReferencedObservableList.ContainsKey(ValueEquals))
                    {
                        Search.ReferencedObservableList.Add(ValueEquals, Id);
                    }
                }
                attribute = paramNode.Attributes["enumEqual"];
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    EnumEqual = attribute.Value;
                }
                attribute = paramNode.Attributes["maxLength"];
                if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                {
                    // int.Parse uses the current culture and throws on non-numeric text.
                    MaxLength = int.Parse(attribute.Value);
                }

                attribute = paramNode.Attributes["format"];
                // Date, time and datetime params fall back to their AppConsts default formats when
                // none is given. Base64 takes a given format and otherwise keeps the existing one.
                // Every other type has Format cleared to null.
                switch (Type.Value)
                {
                    case ParamType.DateParam:
                        if (attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        {
                            Format = AppConsts.DEFAULT_DATE_FORMAT;
                        }
                        else
                        {
                            Format = attribute.Value;
                        }
                        break;
                    case ParamType.TimeParam:
                        if (attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        {
                            Format = AppConsts.DEFAULT_TIME_FORMAT;
                        }
                        else
                        {
                            Format = attribute.Value;
                        }
                        break;
                    case ParamType.DateTimeParam:
                        if (attribute == null || string.IsNullOrWhiteSpace(attribute.Value))
                        {
                            Format = AppConsts.DEFAULT_DATETIME_FORMAT;
                        }
                        else
                        {
                            Format = attribute.Value;
                        }
                        break;
                    case ParamType.Base64Param:
                        if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                        {
                            Format = attribute.Value;
                        }
                        break;
                    default:
                        Format = null;
                        break;

                }

                // The variant attribute is read only when the union has child nodes; a childless
                // union keeps the base values of both DefaultVariant and VariantRefs.
                if (Type.Value == ParamType.UnionParam && paramNode.HasChildNodes)
                {
                    attribute = paramNode.Attributes["variant"];
                    if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                    {
                        DefaultVariant = attribute.Value;
                    }

                    var variants = new List<string>();

                    foreach (XmlNode node in paramNode.ChildNodes)
                    {
                        // Only direct element children named "variant" count, and each adds its
                        // non-blank ref. Refs keep document order, so two variant children with
                        // refs A and B give ["A", "B"].
                        if (node.NodeType == XmlNodeType.Element && string.Equals(node.Name, "variant"))
                        {
                            if (node.Attributes != null)
                            {
                                var refAttribute = node.Attributes["ref"];
                                if (refAttribute != null && !string.IsNullOrWhiteSpace(refAttribute.Value))
                                {
                                    variants.Add(refAttribute.Value);
                                }                                
                            }
                        }
                    }

                    // VariantRefs is replaced only when at least one ref was found.
                    if (variants.Count>0)
                    {
                        VariantRefs = variants.ToArray();
                    }
                }
                else if (Type.Value == ParamType.ArrayParam && paramNode.HasChildNodes)
                {
                    var uniqueRefs = new List<string>();
                    var newSetValues = new Dictionary<string, object>();
                    foreach (XmlNode node in paramNode.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element 
                            && string.Equals(node.Name, "unique") 
                            && node.HasChildNodes)
                        {
                            // Each "field" child of a "unique" element adds its ref; all unique
                            // elements feed the same list.
                            foreach (var field in node.ChildNodes)
                            {
                                var elem = field as XmlNode;
                                if (elem != null && elem.NodeType == XmlNodeType.Element && string.Equals(elem.Name, "field") && elem.Attributes != null)
                                {
                                    var refNode = elem.Attributes["ref"];
                                    if (refNode != null && !string.IsNullOrWhiteSpace(refNode.Value))
                                    {
                                        uniqueRefs.Add(refNode.Value);
                                    }
                                }
                            }
                        }
                        else if (node.NodeType == XmlNodeType.Element
                            && string.Equals(node.Name, "new")
                            && node.HasChildNodes)
                        {
                            
                            foreach (var possibleSetNode in node.ChildNodes)
                            {
                                var elem = possibleSetNode as XmlNode;
                                if (elem != null && elem.NodeType == XmlNodeType.Element && string.Equals(elem.Name, "set") && elem.Attributes != null)
                                {
                                    // Each "set" child of "new" maps its dest to its value, so
                                    // dest="port" value="80" gives "port" mapped to "80". Both
                                    // must be non-blank, and Dictionary.Add throws
                                    // ArgumentException if two sets share a dest.
                                    var ParamRefNode = elem.Attributes["dest"];
                                    var ValueNode = elem.Attributes["value"];
                                    if (ParamRefNode != null
                                        && !string.IsNullOrWhiteSpace(ParamRefNode.Value)
                                        && ValueNode != null
                                        && !string.IsNullOrWhiteSpace(ValueNode.Value))
                                    {
                                        newSetValues.Add(ParamRefNode.Value, ValueNode.Value); // limitation: cannot set an array param here. Param will try to parse the object to its type.
                                    }
                                }
                            }
                        }
                        else if (node.NodeType == XmlNodeType.Element
                                 && string.Equals(node.Name, "array")
                                 && node.HasChildNodes)
                        {
                            // When several "array" children have content, the last one is kept.
                            ArrayValueNode = node;
                        }
                    }

                    if (uniqueRefs.Count > 0)
                    {
                        UniqueRefs = uniqueRefs.ToArray();
                    }
                    // UniqueRefs and NewSetValues are assigned only when non-empty, so an array
                    // with none keeps the base values.
                    if (newSetValues.Keys.Count > 0)
                    {
                        NewSetValues = newSetValues;
                    }
                }
            }
        }

        #endregion Constructors
    }
}
