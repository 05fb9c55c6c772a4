/*
 * Lookup helpers over the loaded Configuration and the WPF visual tree. The constructor stores
 * itself in a static field, so getSearchInstance returns the most recently built Search, or null
 * before any exists. Static sets also let boolean beans that share a listed RefId start from the
 * value of the first such bean seen.
 */
using System.Linq;
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Media.Animation;

namespace UI_Engine
{
    internal class Search
    {
        #region Public Fields

        /// <summary>
        /// Boolean beans already seen for the RefIds in ReferencedObservableBooleanList.
        /// </summary>
        internal static HashSet<ObservableBoolean> ReferencedObservableBoolean = new HashSet<ObservableBoolean>();
        /// <summary>
        /// RefIds whose boolean beans share a value; AddReferencedObservableBoolean ignores beans
        /// with any other RefId.
        /// </summary>
        internal static HashSet<string> ReferencedObservableBooleanList = new HashSet<string>();
        internal static Dictionary<string, string> ReferencedObservableList = new Dictionary<string, string>();

        #endregion
        #region Constructors

        internal Search(Configuration config)
        {
            Config = config;
            search = this;
        }
        #endregion

        #region Internal Methods
        internal static Search getSearchInstance()
        {
            return search;
        }

        public static void AddReferencedObservableBoolean(ObservableBoolean newbean)
        {
            // For a listed RefId, the first bean already held with that RefId gives its value to
            // the new bean's Param.EnclosedBean, and the new bean is then added to the set. The
            // very first bean for a RefId keeps its own value.
            if (newbean != null && Search.ReferencedObservableBooleanList.Contains(newbean.RefId))
            {
                ObservableBoolean oldbean = Search.ReferencedObservableBoolean.Where(x => string.Equals(x.RefId, newbean.RefId)).FirstOrDefault();

                if (oldbean != null)
                {
                    newbean.Param.EnclosedBean.Value = oldbean.Value;
                }

                Search.ReferencedObservableBoolean.Add(newbean);
            }
        }

        /// <summary>
        /// Returns the element itself when it is trackable. Otherwise it unwraps
        /// ContentControl.Content step by step until it finds a trackable element, a non-UIElement
        /// or null.
        /// </summary>
        public static ITrackable TrackableInUI(UIElement element)
        {
            if (element == null)
            {
                return null;
            }
            else if (element is ITrackable)
            {
                return element as ITrackable;
            }
            else if (element is ContentControl)
            {
                return TrackableInUI((element as ContentControl).Content as UIElement);
            }
            return null;
        }

        internal static Window ParentWindow(DependencyObject child)
        {
            // The search starts at the parent, so a Window passed in as child is not returned.
            // Reaching the tree root without a Window gives null.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            Window parent = parentObject as Window;
            if (parent != null)
            {
                return parent;
            }
            return ParentWindow(parentObject);
        }
        internal DxuEnum DxuEnumFromId(string reference)
        {
            if (!string.IsNullOrWhiteSpace(reference))
            {
                // Commons entries take precedence, and the `as` cast gives null when the entry is
                // not a DxuEnum.
                if (Config.Commons.ContainsKey(reference))
                {
                    return Config.Commons[reference] as DxuEnum;
                }
                if (Config.Ids.ContainsKey(reference))
                {
                    XmlNode node = Config.Ids[reference];
                    if (node != null && node.NodeType == XmlNodeType.Element)
                    {
                        // An enums node in Ids is followed through its ref attribute, so id "a"
                        // with ref="b" resolves to whatever "b" resolves to.
                        if (string.Equals(DxuSchema.EnumsParam, node.Name) || string.Equals(DxuSchema.Enums, node.Name))
                        {
                            if (node.Attributes != null)
                            {
                                XmlAttribute refAttribute = node.Attributes["ref"];
                                if (refAttribute != null && !string.IsNullOrWhiteSpace(refAttribute.Value))
                                {
                                    return DxuEnumFromId(refAttribute.Value);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        internal DxuUnion DxuUnionFromId(string reference)
        {
            // Unlike ParamFromId, a missing or null parameter throws InvalidXmlException rather
            // than returning null.
            if (Config.Params.ContainsKey(reference))
            {
                Param param = Config.Params[reference];
                if (param != null)
                {
                    return Config.schema.GetUnion(param, Config);
                }
            }

            throw new InvalidXmlException(string.Format("404: Union Param with ID {0} does not exist", reference));
        }
        internal Param ParamFromId(string reference)
        {
            // An id known to Ids but absent from Params throws, and an id unknown to both gives
            // null.
            if (Config.Params.ContainsKey(reference))
            {
                return Config.Params[reference];
            }
            else if (Config.Ids.ContainsKey(reference))
            {
                throw new Exception("Improper Indexing of Params");
            }

            return null;
        }
        internal Param ParamFromVariantRef(string refId)
        {
            // Returns the first union parameter, in Params enumeration order, whose VariantRefs
            // lists refId, or null.
            foreach (Param param in Config.Params.Values)
            {
                if (param.Type == ParamType.UnionParam && param.VariantRefs != null)
                {
                    foreach (string variant in param.VariantRefs)
                    {
                        if (string.Equals(refId, variant))
                        {
                            return param;
                        }
                    }
                }
            }
            return null;
        }

        internal string ParamIdFromRefId(string refid)
        {
            // Scans the direct children of ParamNode and returns the id attribute of the first
            // child whose ref attribute equals refid, or null.
            foreach (XmlNode Child in Config.ParamNode.ChildNodes)
            {
                // Child.Attributes is null for non-element nodes such as comments, which are
                // passed over.
                XmlAttribute refAttr = Child.Attributes == null ? null : Child.Attributes["ref"];
                if (refAttr != null && string.Equals(refAttr.Value, refid))
                {
                    return Child.Attributes["id"].Value;
                }
            }
            return null;
        }

        #endregion

        #region Private Fields

        private readonly Configuration Config;
        /// <summary>
        /// Set by every constructor call, so the latest Search replaces earlier ones.
        /// </summary>
        private static Search search;

        #endregion
    }
}
