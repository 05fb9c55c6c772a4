using UI_Engine.UI;

namespace UI_Engine
{
    /// <summary>
    /// This interface is mainly for Accordions
    /// </summary>
    internal interface ILeafContainer
    {
        /// <summary>
        /// Returns the beans of all leaves held by the container.
        /// </summary>
        Bean[] GetBeans();
        /// <summary>
        /// Applies a rule action to the contained leaves, using the rule's result.
        /// </summary>
        void ApplyRule(ActionTypes ActionType, string sourceId, RuleDestination destination, bool result, RuleDetails node, Configuration config);

        Node Parent { get; set; }
    }
}
