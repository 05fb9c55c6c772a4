/*
 * Evaluates a V1 rule whose condition is an XML tree of is, isnot, not, and, or, numeric
 * comparison and string test elements. IndexSources collects every ref named anywhere in the tree
 * into Source. Evaluate maps the supplied beans by RefId and walks the tree recursively, reading
 * each leaf's ref and value attributes. ConditionNode has to be set before either call; while it
 * is null, Source is empty and Evaluate returns false.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace UI_Engine.SchemaV1
{
    internal class RuleDetails : global::UI_Engine.RuleDetails
    {
        /// <summary>
        /// Root of the condition tree; it may be any supported element and is read as it stands by
        /// both IndexSources and Evaluate.
        /// </summary>
        internal XmlNode ConditionNode { get; set; }

        internal override void IndexSources()
        {
            var sources = new List<string>();
            IndexSources(sources, ConditionNode);

            // Source lists refs in document order with duplicates kept: an "and" over two tests of
            // ref A and one of B gives ["A", "A", "B"].
            Source = sources.ToArray();
        }

        internal override bool Evaluate(Bean[] beans)
        {
            var beanRefMap = new Dictionary<string, Bean>();
            foreach (var bean in beans)
            {
                // Dictionary.Add throws ArgumentException if two beans share a RefId, so each ref
                // may be supplied only once. A bean with a null RefId throws
                // ArgumentNullException.
                beanRefMap.Add(bean.RefId, bean);
            }

            return evaluate(ConditionNode, beanRefMap);
        }

        private bool evaluate(XmlNode node, Dictionary<string, Bean> beans)
        {
            // A null node, and any element name not listed below, evaluates to false rather than
            // throwing.
            if (node != null)
            {
                var refAttr = node.Attributes == null ? null : node.Attributes["ref"];
                var valueAttr = node.Attributes == null ? null : node.Attributes["value"];
                // A ref missing from the supplied beans leaves bean null; is, isnot and the
                // comparison cases then throw and isnull returns true.
                var bean = refAttr != null && beans.ContainsKey(refAttr.Value) ? beans[refAttr.Value] : null;
                switch (node.Name)
                {
                    #region Boolean

                    case "is":
                        if (bean != null && valueAttr != null)
                        {
                            // The last Compare argument is ignoreCase, so only boolean beans
                            // compare case-insensitively, e.g. "true" matches True.
                            return string.Compare(valueAttr.Value, bean.Value.ToString(), bean is ObservableBoolean) == 0;
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "isnot":
                        if (bean != null && valueAttr != null)
                        {
                            return string.Compare(valueAttr.Value, bean.Value.ToString(), bean is ObservableBoolean) != 0;
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "not":
                        // Only the first element child is negated; later children are ignored, and
                        // a "not" with no element child throws.
                        if (node.HasChildNodes)
                        {
                            foreach (var childNode in node.ChildNodes)
                            {
                                if (((XmlNode)childNode).NodeType == XmlNodeType.Element)
                                {
                                    return !evaluate((XmlNode)childNode, beans);
                                }
                            }
                        }
                        throw new InvalidXmlException("Illegal use of node: " + node.Name);
                    case "and":
                        if (node.HasChildNodes)
                        {
                            // The && stops evaluating once the answer is false, so children after
                            // the first false one are skipped and cannot throw. An "and" whose
                            // children are all non-elements, such as text, is true.
                            bool theAnswer = true;
                            foreach (var childNode in node.ChildNodes)
                            {
                                if (((XmlNode)childNode).NodeType == XmlNodeType.Element)
                                {
                                    theAnswer = theAnswer && evaluate((XmlNode)childNode, beans);
                                }
                            }
                            return theAnswer;
                        }
                        throw new InvalidXmlException("Illegal use of node: " + node.Name);
                    case "or":
                        if (node.HasChildNodes)
                        {
                            // Mirror of "and": children after the first true one are skipped, and
                            // an "or" with no element children is false.
                            bool theAnswer = false;
                            foreach (var childNode in node.ChildNodes)
                            {
                                if (((XmlNode)childNode).NodeType == XmlNodeType.Element)
                                {
                                    theAnswer = theAnswer || evaluate((XmlNode)childNode, beans);
                                }
                            }
                            return theAnswer;
                        }
                        throw new InvalidXmlException("Illegal use of node: " + node.Name);
                    #endregion Boolean

                    #region Comparison
                    case "isl":
                        // Example: a bean value of 5 with value="5.5" makes isl true and isg
                        // false. The bean value must convert to decimal, else Convert.ToDecimal
                        // throws.
                        if (bean != null && valueAttr != null)
                        {
                            // Both sides are decimals; the value attribute is parsed with the
                            // invariant culture, as the file writes it.
                            return System.Convert.ToDecimal(bean.Value) < decimal.Parse(valueAttr.Value, CultureInfo.InvariantCulture);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "isg":
                        if (bean != null && valueAttr != null)
                        {
                            return System.Convert.ToDecimal(bean.Value) > decimal.Parse(valueAttr.Value, CultureInfo.InvariantCulture);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "isle":
                        if (bean != null && valueAttr != null)
                        {
                            return System.Convert.ToDecimal(bean.Value) <= decimal.Parse(valueAttr.Value, CultureInfo.InvariantCulture);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "isge":
                        if (bean != null && valueAttr != null)
                        {
                            return System.Convert.ToDecimal(bean.Value) >= decimal.Parse(valueAttr.Value, CultureInfo.InvariantCulture);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    #endregion Comparison

                    #region Strings
                    case "isnull":
                        // A missing bean, a null value, or a value whose text is empty or
                        // whitespace all count as null, and this test never throws; "isnotnull" is
                        // its exact negation.
                        return bean == null || bean.Value == null || string.IsNullOrWhiteSpace(bean.Value.ToString());
                    case "isnotnull":
                        return bean != null && bean.Value != null && !string.IsNullOrWhiteSpace(bean.Value.ToString());
                    case "startswith":
                        // These string tests need a bean with a non-null value and a value
                        // attribute, and throw InvalidXmlException otherwise. The value is
                        // matched, case-sensitively, against the bean's ToString text.
                        if (bean != null && bean.Value != null && valueAttr != null && valueAttr.Value != null)
                        {
                            return bean.Value.ToString().StartsWith(valueAttr.Value);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "endswith":
                        if (bean != null && bean.Value != null && valueAttr != null && valueAttr.Value != null)
                        {
                            return bean.Value.ToString().EndsWith(valueAttr.Value);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    case "contains":
                        if (bean != null && bean.Value != null && valueAttr != null && valueAttr.Value != null)
                        {
                            return bean.Value.ToString().Contains(valueAttr.Value);
                        }
                        throw new InvalidXmlException(string.Format("{0} or {1} cannot be null in node: {2}", "ref", "value", node.Name));
                    #endregion Strings
                }
                
            }
            return false;
        }

        /// <summary>
        /// Pre-order recursion: the node's own non-blank ref is added before its children's, and
        /// every descendant is visited, including those under not, and, or.
        /// </summary>
        private static void IndexSources(List<string> sources, XmlNode node)
        {
            if (node != null)
            {
                if (node.Attributes != null)
                {
                    var refAttr = node.Attributes["ref"];
                    if (refAttr != null && !string.IsNullOrWhiteSpace(refAttr.Value))
                    {
                        sources.Add(refAttr.Value);
                    }
                }
                if (node.HasChildNodes)
                {
                    foreach (var childNode in node.ChildNodes)
                    {
                        IndexSources(sources, (XmlNode)childNode);
                    }
                }
            }
        }
    }
}
