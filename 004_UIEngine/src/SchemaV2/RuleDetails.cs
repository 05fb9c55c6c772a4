/*
 * Evaluates a rule's condition against bean values. IndexSources collects the bean ids a rule
 * reads and stores them in Source: the rule node's src attribute when there is no condition, or
 * else every bracketed id in the condition. Evaluate maps the beans by RefId and replaces each
 * "[id]" in the text with that bean's value written as an expression literal. It then compiles the
 * result and returns it only if it is a bool. Evaluating the stored Condition relies on Source, so
 * IndexSources must run first; any other condition text is scanned at call time.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using ExpressionEvaluator;

namespace UI_Engine.SchemaV2;

internal class RuleDetails : UI_Engine.RuleDetails
{
    /// <summary>
    /// XML element the rule was read from; only its src attribute is read, and only when Condition
    /// is blank.
    /// </summary>
    internal XmlNode RuleNode;
    /// <summary>
    /// Text that names bean ids in square brackets, such as "[a] &gt; 2"; when blank, the rule
    /// reads only the node's src attribute.
    /// </summary>
    internal String Condition;

    internal override void IndexSources()
    {
        var sources = new List<string>();
        IndexSources(sources, RuleNode);
        Source = sources.ToArray();
    }

    internal bool Evaluate(String condition, Bean[] beans)
    {
        // Dictionary.Add throws ArgumentException when two beans share a RefId.
        var beanMap = new Dictionary<string, Bean>();
        foreach (var b in beans)
        {
            beanMap.Add(b.RefId, b);
        }

        return evaluate(condition, beanMap);
    }

    internal override bool Evaluate(Bean[] beans)
    {
        var beanMap = new Dictionary<string, Bean>();
        foreach (var b in beans)
        {
            beanMap.Add(b.RefId, b);
        }

        return evaluate(Condition, beanMap);
    }

    private bool evaluate(String eval, Dictionary<string, Bean> beans)
    {
        List<string> sources = new List<string>();

        // The static Equals compares the strings by value, so text equal to Condition uses the
        // precomputed Source list. Other text is scanned fresh; an id repeated in it is listed
        // twice, but the second Replace finds nothing left to replace.
        if (!Equals(eval, Condition))
        {
            IndexSources(sources, eval);
            foreach (var source in sources)
            {
                if (beans.ContainsKey(source))
                {
                    // Ids with no matching bean stay in the text as "[id]". Example: with bean a
                    // holding 5, "[a] > 2" becomes "5 > 2" and evaluates to true.
                    eval = eval.Replace(string.Format("[" + source + "]"), ToEvalExpression(GetBeanValueString(beans[source])));
                }
            }
        }
        else
        {
            foreach (var source in Source)
            {
                if (beans.ContainsKey(source))
                {
                    eval = eval.Replace(string.Format("[" + source + "]"), ToEvalExpression(GetBeanValueString(beans[source])));
                }
            }
        }

        var expression = new CompiledExpression(eval);

        // A result that is not a bool, such as a number, also ends in false; only
        // InvalidOperationException is caught, so other exceptions reach the caller.
        try
        {
            var result = expression.Eval();
            if (result is bool)
                return (bool) result;
        }
        catch (System.InvalidOperationException ioe)
        {
            // Ignore it when calculation is failed.
        }

        return false;
    }

    /// <summary>
    /// Writes a bean value as an expression literal: integers stay bare, the words True and False
    /// become 1 and 0, and anything else is wrapped in single quotes. Enum beans give their number;
    /// union beans give their enum number or the text of another value; a value of the wrong kind
    /// for its type gives ''. Example: enum value 3 gives "3", and text abc gives "'abc'".
    /// </summary>
    internal static string GetBeanValueString(Bean bean)
    {
        long result = 0;
        string value = bean.Value.ToString();
        if (bean.Param.Type != null)
        {
            switch (bean.Param.Type)
            {
                case ParamType.EnumsParam:
                    if (bean.Value is EnumValue enumValue)
                        value = enumValue.value.ToString();
                    else
                        return "''";
                    break;
                case ParamType.UnionParam:
                    if (bean.Value is UnionObject unionObject)
                    {
                        switch (unionObject.Value)
                        {
                            case EnumValue unionEnum:
                                value = unionEnum.value.ToString();
                                break;
                            // With several union beans in the item, the last one's enum value
                            // wins; a union whose value is not an EnumValue is passed over.
                            case ArrayItem arrayItem:
                            {
                                foreach (Bean b in arrayItem)
                                {
                                    if (b.Value is UnionObject memberUnion && memberUnion.Value is EnumValue memberEnum)
                                    {
                                        value = memberEnum.value.ToString();
                                    }
                                }

                                break;
                            }
                            default:
                                value = unionObject.Value.ToString();
                                break;
                        }
                    }
                    else
                        return "''";

                    break;
                default:
                    value = bean.Value.ToString();
                    break;
            }
        }

        // Int64.TryParse decides what counts as a number; a decimal such as 1.5 fails it and is
        // quoted as text.
        if (Int64.TryParse(value, out result))
            return value;
        else
        {
            if (value == "False" || value == "false")
                return "0";

            if (value == "True" || value == "true")
                return "1";

            return "'" + value + "'";
        }
    }

    /// <summary>
    /// Backslashes are doubled before the boolean check, so a token containing a backslash is never
    /// turned into 0 or 1; quotes inside a quoted text are escaped.
    /// </summary>
    private String ToEvalExpression(String token)
    {
        token = token.Replace("\\", "\\\\");
        // A length above 2 skips the empty literal ''. Example: 'it's' becomes 'it\'s'.
        if (token.Length > 2 && token[0] == '\'' && token[token.Length - 1] == '\'')
            token = "'" + token.Substring(1, token.Length - 2).Replace("'", "\\'") + "'";
        switch (token)
        {
            case "False":
            case "false":
                return "0";
            case "True":
            case "true":
                return "1";
            default:
                return token == "" || token == null ? "''" : token;
        }
    }

    private void IndexSources(List<String> sources, XmlNode node)
    {
        if (node != null)
        {
            // With no condition, the node's src attribute is the single source; otherwise the node
            // only has to be non-null, and Condition is scanned instead.
            if (String.IsNullOrWhiteSpace(Condition))
            {
                if (node.Attributes != null)
                {
                    var src = node.Attributes["src"];

                    if (src != null && !String.IsNullOrWhiteSpace(src.Value))
                    {
                        sources.Add(src.Value);
                    }
                }
            }
            else
            {
                // Matches brackets that hold only letters, digits and underscores; each id is kept
                // once, in order of first appearance.
                var matches = Regex.Matches(Condition, @"\[[a-zA-Z_0-9]*\]");

                foreach (var m in matches)
                {
                    var srcId = m.ToString().Trim(new[] {'[', ']'});
                    if (!sources.Contains(srcId))
                    {
                        sources.Add(srcId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the node overload, this one keeps duplicate ids and ignores the rule's Condition.
    /// </summary>
    private void IndexSources(List<String> sources, String cond)
    {
        if (String.IsNullOrWhiteSpace(cond))
            return;

        var matches = Regex.Matches(cond, @"\[[a-zA-Z_0-9]*\]");

        foreach (var m in matches)
        {
            var srcId = m.ToString().Trim(new[] {'[', ']'});
            sources.Add(srcId);
        }
    }
}
