/*
 * Abstract rule holding source ids, a condition flag and destinations; subclasses index their
 * sources and evaluate beans.
 */
namespace UI_Engine
{
    abstract class RuleDetails
    {
        internal string[] Source { get; set; }
        internal bool hasCondition { get; set; }
        internal RuleDestination[] RuleDests { get; set; }
        internal abstract void IndexSources();
        internal abstract bool Evaluate(Bean[] beans);
    }
}
