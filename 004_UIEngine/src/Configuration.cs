/*
 * Holds the indexes of one parsed configuration document and the helpers built over it. The main
 * constructor creates empty dictionaries and the Search, I18N, Dependency and change-history
 * helpers, each given this instance, and then runs the eight abstract indexers in a fixed order so
 * that a schema subclass can fill them. The copy constructor shares the same dictionaries and
 * helpers by reference, so an index changed through one instance is seen through the other. The
 * abstract factory methods let schema-specific code build beans, array items and notes.
 */
using System.Collections.Generic;
using System.Xml;

namespace UI_Engine
{
    /// <summary>
    /// A loaded configuration document: its sections, ids, params, values, rules and notes, indexed
    /// by the schema-specific subclass in the order the indexers depend on.
    /// </summary>
    public abstract class Configuration
    {
        internal readonly Dictionary<string, XmlNode> Ids;
        internal readonly Dictionary<string, Param> Params;
        internal readonly Dictionary<string, Bean> Values;
        internal readonly Dictionary<string, object> Commons;
        internal readonly Dictionary<string, List<RuleDetails>> Rules;
        internal readonly Dictionary<string, string> Notes;

        internal readonly DxuSchema schema;
        internal readonly Search Search;
        internal readonly I18N I18N;
        internal readonly Dependency Dependency;
        internal readonly ChangeHistory ChangesHistory;
        internal UI.DxuContextMenu ContextMenu { get; set; }

        /// <summary>
        /// The document as it was passed in; the indexes point into its nodes.
        /// </summary>
        internal readonly XmlDocument originalDocument;
        /// <summary>
        /// Section nodes stay null unless indexNodes sets them; the later indexers run after it and
        /// can read them.
        /// </summary>
        internal XmlNode DeviceInfoNode, CommonNode, ParamNode, RuleNode, ViewNode, ValueNode, MessageNode, UserNode;

        protected Configuration(XmlDocument doc, XmlNode configNode, DxuSchema schema)
        {
            originalDocument = doc;
            this.schema = schema;
            Ids = new Dictionary<string, XmlNode>();
            Params = new Dictionary<string, Param>();
            Values = new Dictionary<string, Bean>();
            Commons = new Dictionary<string, object>();
            Rules = new Dictionary<string, List<RuleDetails>>();
            Notes = new Dictionary<string, string>();
            // The helpers are built before any indexer runs, so an indexer may call them, though
            // the dictionaries are still filling at that point.
            Search = new Search(this);
            I18N = new I18N(this);
            Dependency = new Dependency(this);
            ChangesHistory = new ChangeHistory();

            // Each indexer reads what the ones before it filled in: sections, then ids, the shared
            // enums and structs, params, values, rules and notes.
            indexNodes(configNode);
            indexIds(configNode);
            indexSharedInCommons();
            indexStructInCommons();
            indexParams();
            indexValues();
            indexRules();
            indexNotes();
        }

        /// <summary>
        /// Shares every index of the other configuration without reading the document again.
        /// </summary>
        protected Configuration(Configuration other)
        {
            // The dictionaries and helpers are shared objects, not copies. The section node fields
            // are copied as references, so assigning a new node to one of them later on either
            // instance does not change the other.
            Ids = other.Ids;
            Params = other.Params;
            Values = other.Values;
            Commons = other.Commons;
            Rules = other.Rules;
            Notes = other.Notes;
            schema = other.schema;
            Search = other.Search;
            I18N = other.I18N;
            Dependency = other.Dependency;
            ChangesHistory = other.ChangesHistory;
            // The context menu is copied when this constructor runs. Setting it afterwards on
            // either instance does not carry over.
            ContextMenu = other.ContextMenu;
            originalDocument = other.originalDocument;
            DeviceInfoNode = other.DeviceInfoNode;
            CommonNode = other.CommonNode;
            ParamNode = other.ParamNode;
            RuleNode = other.RuleNode;
            ViewNode = other.ViewNode;
            ValueNode = other.ValueNode;
            MessageNode = other.MessageNode;
            UserNode = other.UserNode;
        }

        internal abstract Bean ConstructBean(string refId, object value);
        internal abstract ArrayElement GetArrayItems(XmlNode arrayNode);
        internal abstract ArrayItem GetArrayItem(XmlNode itemNode);
        internal abstract ArrayItem GetArrayItemFromUnion(XmlNode itemNode);
        internal abstract void AddOrEditNote(string id, string comment);

        protected abstract void indexNodes(XmlNode configNode);
        protected abstract void indexIds(XmlNode node);
        protected abstract void indexSharedInCommons();
        protected abstract void indexStructInCommons();
        protected abstract void indexParams();
        protected abstract void indexValues();
        protected abstract void indexRules();
        protected abstract void indexNotes();
    }
}
