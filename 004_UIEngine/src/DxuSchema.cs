/*
 * Holds the element names that schema versions 1 and 2 use and the version of this instance.
 * Subclasses supply the abstract factories that build the configuration, params, unions, views,
 * nodes and rules. ParseLeafElement is the shared dispatch from a view element to its control. It
 * filters by tag, resolves the ref attribute through config.Search, and then chooses the control
 * by the param's type, using the tag and version only within that type.
 */
using System.Windows;
using System.Xml;

namespace UI_Engine
{
    /// <summary>
    /// The element names of one schema version and the factory of its configuration, params,
    /// unions, views, rules and controls.
    /// </summary>
    public abstract class DxuSchema
    {
        // Param element names of version 1.
        internal const string BoolParam = "boolParam";
        internal const string EnumsParam = "enumsParam";
        internal const string IntegerParam = "integerParam";
        internal const string StringParam = "stringParam";
        internal const string UnionParam = "unionParam";
        internal const string UriParam = "uriParam";
        internal const string IpAddressParam = "ipAddressParam";
        internal const string ArrayParam = "arrayParam";
        internal const string Base64Param = "base64Param";
        internal const string BinHexParam = "binHexParam";
        internal const string UnicodeParam = "unicodeParam";
        internal const string Pwd2Param = "pwd2Param";
        internal const string LongParam = "longParam";
        internal const string FloatParam = "floatParam";
        internal const string DoubleParam = "doubleParam";
        internal const string TimeParam = "timeParam";
        internal const string DateParam = "dateParam";
        internal const string DateTimeParam = "dateTimeParam";
        internal const string SHA512PasswordParam = "SHA512PasswordParam";

        // Value element names, which are also the param element names of version 2.
        internal const string Bool = "bool";
        internal const string Enums = "enums";
        internal const string Integer = "integer";
        internal const string String = "string";
        internal const string Union = "union";
        internal const string Array = "array";
        internal const string Uri = "uri";
        internal const string Base64 = "base64";
        internal const string Unicode = "unicode";
        internal const string Long = "long";
        internal const string Float = "float";
        internal const string Double = "double";
        internal const string Time = "time";
        internal const string Date = "date";
        internal const string DateTime = "dateTime";
        internal const string Pwd2 = "pwd2";
        internal const string IpAddress = "ipAddress";
        internal const string IpAddr = "ipAddr";
        internal const string BinHex = "binHex";
        internal const string SHA512PasswordValue = "SHA512PasswordValue";
        internal const string SHA512 = "SHA512";

        // View element names.
        internal const string Node = "node";
        internal const string NavItem = "navitem";
        internal const string Nav = "nav";

        /// <summary>
        /// ParseLeafElement compares this with schema.V1 and schema.V2 to choose between version 1
        /// and version 2 controls.
        /// </summary>
        public readonly schema version;

        protected DxuSchema(schema v)
        {
            version = v;
        }

        public abstract string getValueTypeFromRef(Configuration config, string id);
        internal abstract ParamType? GetTypeFromName(string nodeName);
        internal abstract Configuration GetConfiguration(XmlDocument doc, XmlNode configNode);
        internal abstract Param GetParam(XmlNode paramNode, Configuration config);
        internal abstract DxuUnion GetUnion(Param param, Configuration config);
        internal abstract UI.Views GetViews(Configuration config);
        internal abstract UIElement GetViewChildren(XmlNodeList childrenOfView, Configuration config);
        internal abstract UI.Node GetNode(XmlNode node, Configuration config);
        internal abstract string GetBeanLabel(Bean bean, Configuration config);
        internal abstract RuleDetails GetRuleDetails();

        /// <summary>
        /// Turns a view element into its control. Frames and grids are chosen by tag; the other
        /// tags take the family of the referenced param's type, and the tag picks the form within
        /// it. An unknown tag or ref gives null, and the row is left out.
        /// </summary>
        internal virtual IBranchElement ParseLeafElement(XmlNode node, Configuration config)
        {
            // The first switch only admits tags. Frame and grid are returned at once, and any tag
            // not listed here yields null before the ref is read.
            switch (node.Name)
            {
                case "frame":
                    return new UI.FrameElement(node, config);
                case "grid":
                    return new UI.GridElement(node, config);
                // These tags do not choose the control family. They only pass on to the lookup of
                // the referenced param.
                case "edit": case "check": case "toggle": case "spin": case "slider": case "unicode":
                case "combo": case "radio": case "accordion": case "options": case "table": case "structview":
                    break;
                default:
                    return null;
            }
            XmlAttribute refAttribute = node.Attributes["ref"];
            // A missing ref attribute and an id that Search cannot resolve both end up as a null
            // param.
            Param param = refAttribute == null ? null : config.Search.ParamFromId(refAttribute.Value);
            // A param whose type could not be determined is skipped in the same way as a missing
            // one.
            if (param == null || param.Type == null)
            {
                return null;
            }
            // This is null when config is not a SchemaV2.Configuration. It is passed only to the
            // SchemaV2 controls.
            var configV2 = config as SchemaV2.Configuration;
            switch (param.Type.Value)
            {
                case ParamType.EnumsParam:
                    // Under version 2 every enum param becomes a SchemaV2.ComboElement, so a
                    // "radio" tag still gives a combo.
                    if (version == schema.V2) return new SchemaV2.ComboElement(node, configV2);
                    // Under any other version, "radio" gives radio buttons and every other
                    // admitted tag, "edit" included, gives a combo.
                    return node.Name == "radio" ? new UI.RadioElement(node, config) : (IBranchElement)new UI.ComboElement(node, config);
                case ParamType.UnionParam:
                    // The union order is V1 first, then "options", then combo versus the rest. So
                    // any version other than V1 falls through to the version 2 union controls.
                    if (version == schema.V1) return node.Name == "accordion" ? new UI.AccordionElement(node, config) : (IBranchElement)new UI.GroupComboElement(node, config);
                    if (node.Name == "options") return new SchemaV2.OptionsElement(node, configV2);
                    // Example: in a version 2 document, a "combo" tag gives a UnionElement, while
                    // "radio" or "accordion" gives a UnionCombo.
                    return node.Name == "combo" ? new SchemaV2.UnionElement(node, configV2) : (IBranchElement)new SchemaV2.UnionCombo(node, configV2);
                case ParamType.ArrayParam:
                    // Any tag other than "structview" on an array param, "edit" included, gives a
                    // table.
                    return node.Name == "structview" ? new UI.StructElement(node, config) : (IBranchElement)new UI.TableElement(node, config);
                case ParamType.IntegerParam:
                case ParamType.LongParam:
                case ParamType.FloatParam:
                case ParamType.DoubleParam:
                    // Example: an "edit" tag whose ref is an integer param gives a SpinElement.
                    // Only "slider" gives a slider.
                    return node.Name == "slider" ? new UI.SliderElement(node, config) : (IBranchElement)new UI.SpinElement(node, config);
                case ParamType.BoolParam:
                    // For a bool param, "toggle" gives a toggle. Every other tag is built through
                    // CheckElement.ForNode.
                    return node.Name == "toggle" ? new UI.ToggleElement(node, config) : (IBranchElement)UI.CheckElement.ForNode(node, config);
                case ParamType.UnicodeParam:
                    // A unicode param gets the unicode control whatever the tag is.
                    return new UI.UnicodeElement(node, config);
                default:
                    // Every type not listed above, such as string, uri or date, becomes a plain
                    // edit box even under a "slider" or "combo" tag.
                    return new UI.EditElement(node, config);
            }
        }
    }
}
