/*
 * Version-1 schema: it turns the names of parameter elements in the configuration XML into
 * value-type names and ParamType values, and it builds the V1 Configuration, Param, DxuUnion,
 * Views, Node and RuleDetails objects behind the base DxuSchema types. It also turns a bean's
 * value into display text. Every name check compares against constants held by the base class.
 * GetBeanLabel reaches enums, unions and params through the configuration's Search.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using UI_Engine.UI;

namespace UI_Engine.SchemaV1
{
    internal class DxuSchema : global::UI_Engine.DxuSchema
    {
        internal DxuSchema() : base(schema.V1)
        {
        }

        /// <summary>
        /// Looks the id up in config.Ids and maps the found element's name to the matching
        /// value-type name; for example, an element named as IntegerParam gives Integer. Any miss
        /// gives String: an unknown id, a null entry, or an element name with no case here. That
        /// includes the StringParam name, which has no case of its own.
        /// </summary>
        public override string getValueTypeFromRef(global::UI_Engine.Configuration config, string id)
        {
            if (config.Ids.ContainsKey(id))
            {
                var elem = config.Ids[id];
                if (elem!=null)
                {
                    switch (elem.Name) {
                        case BoolParam:
                            return Bool;
                        case EnumsParam:
                            return Enums;
                        case IntegerParam:
                            return Integer;
                        case UriParam:
                            return Uri;
                        case IpAddressParam:
                            return IpAddress;
                        case ArrayParam:
                            return Array;
                        case UnionParam:
                            return Union;
                        case Base64Param:
                            return Base64;
                        case BinHexParam:
                            return BinHex;
                        case UnicodeParam:
                            return Unicode;
                        case Pwd2Param:
                            return Pwd2;
                        case SHA512PasswordParam:
                            return SHA512PasswordValue;
                        case LongParam:
                            return Long;
                        case FloatParam:
                            return Float;
                        case DoubleParam:
                            return Double;
                        case TimeParam:
                            return Time;
                        case DateParam:
                            return Date;
                        case DateTimeParam:
                            return DateTime;
                        default:
                            return String;
                    }
                } 
            }
            return String;
        }

        /// <summary>
        /// Unlike getValueTypeFromRef, StringParam has its own case here, and an unknown name gives
        /// null rather than a string type, so a null result marks a node that is not a parameter
        /// element.
        /// </summary>
        internal override ParamType? GetTypeFromName(string nodeName)
        {
            switch (nodeName)
            {
                case BoolParam:
                    return ParamType.BoolParam;
                case EnumsParam:
                    return ParamType.EnumsParam;
                case IntegerParam:
                    return ParamType.IntegerParam;
                case StringParam:
                    return ParamType.StringParam;
                case UnionParam:
                    return ParamType.UnionParam;
                case UriParam:
                    return ParamType.UriParam;
                case IpAddressParam:
                    return ParamType.IpAddressParam;
                case ArrayParam:
                    return ParamType.ArrayParam;
                case Base64Param:
                    return ParamType.Base64Param;
                case BinHexParam:
                    return ParamType.BinHexParam;
                case UnicodeParam:
                    return ParamType.UnicodeParam;
                case Pwd2Param:
                    return ParamType.Pwd2Param;
                case SHA512PasswordParam:
                    return ParamType.SHA512PasswordParam;
                case LongParam:
                    return ParamType.LongParam;
                case FloatParam:
                    return ParamType.FloatParam;
                case DoubleParam:
                    return ParamType.DoubleParam;
                case TimeParam:
                    return ParamType.TimeParam;
                case DateParam:
                    return ParamType.DateParam;
                case DateTimeParam:
                    return ParamType.DateTimeParam;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each factory method returns the SchemaV1 subclass of the requested base type and passes
        /// its arguments straight to that constructor.
        /// </summary>
        internal override global::UI_Engine.Configuration GetConfiguration(XmlDocument doc, XmlNode configNode)
        {
            return new Configuration(doc, configNode);
        }

        internal override global::UI_Engine.Param GetParam(XmlNode paramNode, global::UI_Engine.Configuration config)
        {
            return new Param(paramNode, config);
        }

        internal override global::UI_Engine.DxuUnion GetUnion(global::UI_Engine.Param param, global::UI_Engine.Configuration config)
        {
            return new DxuUnion(param, config);
        }

        internal override global::UI_Engine.UI.Views GetViews(global::UI_Engine.Configuration config)
        {
            return new Views(config);
        }

        /// <summary>
        /// Only the last element named Nav is used; a list that holds no Nav element gives no
        /// children, as an empty list does.
        /// </summary>
        internal override UIElement GetViewChildren(XmlNodeList childrenOfView, global::UI_Engine.Configuration config)
        {
            // A null or empty list returns null without scanning. The foreach casts each item to
            // XmlElement, so the list must hold element nodes only; a text or comment node there
            // throws InvalidCastException.
            if (childrenOfView!=null && childrenOfView.Count>0)
            {
                XmlElement navsElem = null;
                foreach (XmlElement elem in childrenOfView)
                {
                    if (elem.Name==Nav)
                    {
                        navsElem = elem;
                    }
                }

                // The Nodes tree is built from the children of the chosen Nav element, not from
                // the element itself.
                return navsElem == null ? null : new Nodes(navsElem.ChildNodes, config);
            }
            return null;
        }

        internal override global::UI_Engine.UI.Node GetNode(XmlNode node, global::UI_Engine.Configuration config)
        {
            var nodeName = node.Name;
            // Only nav items become tree nodes; any other node name gives null.
            if (nodeName == NavItem)
            {
                return new Node(node, config);
            }
            return null;
        }

        internal override string GetBeanLabel(Bean bean, global::UI_Engine.Configuration config)
        {
            // A bean with a blank RefId gets no label at all: the method returns null, not the
            // value text.
            if (!string.IsNullOrWhiteSpace(bean.RefId))
            {
                if (bean.ParamType == ParamType.EnumsParam)
                {
                    var enums = config.Search.DxuEnumFromId(bean.RefId);

                    if (enums != null)
                    {

                        // FirstOrDefault picks the first entry whose Value equals the bean's
                        // value, so with duplicate values the earlier entry's label wins. With no
                        // match, or no enum found, the raw value text is returned.
                        var element = enums.Get.Where(x => x.Value.Equals(bean.Value)).FirstOrDefault();
                        if (element != null)
                        {
                            return element.Label;    
                        }
                        
                    }

                    return bean.Value.ToString();
                }
                else if (bean.ParamType == ParamType.UnionParam)
                {
                    var union = config.Search.DxuUnionFromId(bean.RefId);
                    // Union labels need the grouped bean, whose Value carries both the chosen
                    // variant id (VarientRef) and the value within it. Any other bean type, or a
                    // union that is not found, falls back to the raw value text.
                    var gBean = bean as ObservableGroupedInteger;
                    if (gBean != null && union != null)
                    {
                        if (union.enumElements.Count > 0)
                        {
                            // SingleOrDefault throws InvalidOperationException if two enums in the
                            // union share the variant id, and likewise below if two entries share
                            // the integer value.
                            var dxuEnum = union.Get.Where(x=>x.Id.Equals(gBean.Value.VarientRef)).SingleOrDefault();
                            if (dxuEnum != null)
                            {
                                // Example: VarientRef names an enum labelled Speed whose entry
                                // with value 2 is labelled Fast, so the result is "Fast (Speed)".
                                // If the enum or the entry is not found, the code drops to the raw
                                // value text.
                                var enumVarient = dxuEnum.Get.Where(x => (int)x.Value == Convert.ToInt32(gBean.Value.Value)).SingleOrDefault();
                                if (enumVarient != null)
                                {
                                    return string.Format("{0} ({1})", enumVarient.Label, dxuEnum.Label);
                                }
                            }
                        }
                        else if (union.paramElements.Count > 0)
                        {
                            // For a union of params the label is the chosen param's own label.
                            // Unlike the enum branch, a variant id not found among the params
                            // throws instead of falling back.
                            var prm = union.Params.Where(x => x.Id.Equals(gBean.Value.VarientRef)).SingleOrDefault();
                            if (prm != null)
                            {
                                return prm.Label;
                            }
                            throw new InvalidXmlException(string.Format("404: Param not found {0}", gBean.Value.VarientRef));
                        }
                    }
                    return bean.Value.ToString();
                }
                else if (bean.ParamType == ParamType.Pwd2Param)
                {
                    // Any non-empty password shows as six asterisks whatever its length; an empty
                    // one stays empty.
                    return bean.Value.ToString().Length > 0 ? "******" : bean.Value.ToString();
                }
                else
                {
                    return bean.Value.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new V1 RuleDetails on each call; its ConditionNode starts unset and has to be
        /// assigned before IndexSources or Evaluate give a useful result.
        /// </summary>
        internal override UI_Engine.RuleDetails GetRuleDetails()
        {
            return new RuleDetails();
        }
    }
}
