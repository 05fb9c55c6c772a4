/*
 * Pairs a referenced id with an action type and its rule node.
 */
using System.Xml;

namespace UI_Engine
{
    class RuleDestination
    {
        public string RefId { get; set; }
        public ActionTypes ActionType { get; set; }
        public XmlNode RuleNode { get; set; }
    }
}
