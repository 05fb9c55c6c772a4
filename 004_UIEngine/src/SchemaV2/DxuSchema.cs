/*
 * Serves as the V2 schema's factory and name table: it maps element names to param types and value
 * type names, creates the V2 Configuration, Param, DxuUnion, Views, NodeTab, Node and RuleDetails
 * objects, and formats a bean's value as display text. The V2 Configuration holds its own instance
 * and calls GetParam and GetRuleDetails while indexing, and GetBeanLabel reads enums and unions
 * back through the configuration's Search.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.UI;

namespace UI_Engine.SchemaV2
{
    internal class DxuSchema : UI_Engine.DxuSchema
    {
        internal DxuSchema() : base(schema.V2) { }

        /// <summary>
        /// Finds the node for id in config.Ids and reports its value type by element name. The
        /// listed names map to themselves, while the Long name, any other name and an id not in Ids
        /// all give String.
        /// </summary>
        public override String getValueTypeFromRef(UI_Engine.Configuration config, String id)
        {
            if (config.Ids.ContainsKey(id))
            {
                XmlNode param_node = config.Ids[id];
                if (param_node != null)
                {
                    switch (param_node.Name) 
                    { 
                        case Bool: return Bool;
                        case Enums: return Enums;
                        case Integer: return Integer;
                        case IpAddr: return IpAddr;
                        case Array: return Array;
                        case Union: return Union;
                        case Pwd2: return Pwd2;
                        case SHA512: return SHA512;
                        case Long: return String;
                        default: return String;
                    }
                }
            }
            return String;
        }

        /// <summary>
        /// Maps a param element name to its ParamType; any other name, the Long constant included,
        /// gives null.
        /// </summary>
        internal override ParamType? GetTypeFromName(string nodeName)
        {
            switch (nodeName)
            {
                case Bool: return ParamType.BoolParam;
                case Enums: return ParamType.EnumsParam;
                case Integer: return ParamType.IntegerParam;
                case String: return ParamType.StringParam;
                case Union: return ParamType.UnionParam;
                case IpAddr: return ParamType.IpAddressParam;
                case Array: return ParamType.ArrayParam;
                case Pwd2: return ParamType.Pwd2Param;
                case SHA512: return ParamType.SHA512PasswordParam;
                default: return null;
            }
        }

        internal override UI_Engine.Configuration GetConfiguration(XmlDocument doc, XmlNode configNode)
        {
            return new Configuration(doc, configNode);
        }

        internal override UI_Engine.Param GetParam(System.Xml.XmlNode paramNode, UI_Engine.Configuration config) 
        { 
            return new Param(paramNode, config); 
        }

        internal override UI_Engine.DxuUnion GetUnion(UI_Engine.Param param, UI_Engine.Configuration config)
        {
            return new DxuUnion(param, config);
        }

        internal override UI_Engine.UI.Views GetViews(UI_Engine.Configuration config) { return new SchemaV2.Views(config); }

        /// <summary>
        /// A non-empty list is shown as a NodeTab built against the V2 configuration; an empty or
        /// null list gives null.
        /// </summary>
        internal override UIElement GetViewChildren(XmlNodeList childrenOfView, UI_Engine.Configuration config)
        {
            if (childrenOfView != null && childrenOfView.Count > 0)
                return new NodeTab(childrenOfView, config as UI_Engine.SchemaV2.Configuration);
            return null;
        }

        /// <summary>
        /// Only elements named by the Node constant become view nodes; all others give null.
        /// </summary>
        internal override UI_Engine.UI.Node GetNode(XmlNode node, UI_Engine.Configuration config)
        {
            string nodeName = node.Name;
            if (nodeName == DxuSchema.Node)
                return new SchemaV2.Node(node, config);
            return null;
        }

        /// <summary>
        /// Produces display text for a bean, or null when its RefId is blank. Enum values show
        /// their label when the referenced enum has one, union beans that are
        /// ObservableGroupedInteger go through DxuUnion.GetValue, and a non-empty Pwd2 value shows
        /// as six asterisks; everything else falls back to Value.ToString().
        /// </summary>
        internal override string GetBeanLabel(Bean bean, UI_Engine.Configuration config)
        {
            if (!string.IsNullOrWhiteSpace(bean.RefId))
            {
                if (bean.ParamType == ParamType.EnumsParam)
                {
                    DxuEnum refEnum = config.Search.DxuEnumFromId(bean.RefId);
                    if (refEnum != null)
                    {
                        // SingleOrDefault throws if two elements in the enum share the value, so
                        // values must be unique within an enum; no match falls back to the raw
                        // value.
                        DxuEnumElement label = refEnum.Get.Where(enumel => enumel.Value.Equals(bean.Value)).SingleOrDefault();
                        if (label != null)
                        {
                            return label.Label;
                        }
                    }
                    return bean.Value.ToString();
                }
                else if (bean.ParamType == ParamType.UnionParam)
                {
                    DxuUnion refUnion = config.Search.DxuUnionFromId(bean.RefId) as DxuUnion;
                    ObservableGroupedInteger obs = bean as ObservableGroupedInteger;
                    if (refUnion != null)
                    {
                        if (obs != null)
                        {
                            return refUnion.GetValue(obs.Value.VarientRef, obs.Value.Value);
                        }
                        return bean.Value.ToString();
                    }
                    return bean.Value.ToString();
                }
                else if (bean.ParamType == ParamType.Pwd2Param)
                {
                    // An empty Pwd2 value is not masked and falls through to empty text.
                    if (bean.Value.ToString().Length > 0)
                        return "******";
                }
                return bean.Value.ToString();
            }
            return null;
        }

        internal override UI_Engine.RuleDetails GetRuleDetails()
        {
            return new SchemaV2.RuleDetails();
        }
    }
}
