/*
 * Runs the rules attached to a changed leaf element. CheckDependencies looks up the rule list
 * stored under the element's DxuId.Id in the configuration, and each rule reaches its destinations
 * through the leaf's container. Rules without a condition apply every destination with a true
 * result. Conditional rules are first evaluated against the container's beans, and how that result
 * reaches the destinations depends on the schema version.
 */
using System.Collections.Generic;
using System.Xml;

namespace UI_Engine
{
    internal class Dependency
    {


        private readonly Configuration Config;
        internal Dependency(Configuration config)
        {
            Config = config;
        }



        /// <summary>
        /// Processes all dependencies caused by a leaf element
        /// </summary>
        /// 
        /// <param name="leafElement">Dependency source</param>
        public void CheckDependencies(ILeafElement leafElement)
        {
            // Elements with no entry in Config.Rules, or with an empty list, cause nothing to
            // happen.
            if (Config.Rules.ContainsKey(leafElement.DxuId.Id))
            {
                List<RuleDetails> rules = Config.Rules[leafElement.DxuId.Id];
                if (rules != null && rules.Count > 0)
                {
                    foreach (RuleDetails rule in rules)
                    {
                        ProcessDependency(leafElement, rule);
                    }
                }
            }
        }

        private void ProcessDependency(ILeafElement element, RuleDetails node)
        {
            // If the element has no container, its rules are skipped.
            ILeafContainer container = UI.LeafElements.GetLeafContainer(element);
            if (container != null)
            {
                if (!node.hasCondition)
                {
                    if (node != null && node.RuleDests != null && node.RuleDests.Length > 0)
                    {
                        foreach (RuleDestination destination in node.RuleDests)
                            this.ProcessDependency(container, element.DxuId.Id, destination, true, node);
                    }

                    return;
                }
                else
                {
                    // Evaluate node condition
                    this.ProcessDependency(container, node, element.DxuId.Id);
                }
            }
        }

        private void ProcessDependency(ILeafContainer container, RuleDetails node, string source)
        {
            if (node != null && node.RuleDests != null && node.RuleDests.Length > 0)
            {
                // The condition is evaluated against the beans of the source element's container.
                bool result = node.Evaluate(container.GetBeans());
                // Schema V1: the single result is applied to every destination.
                if (Config.schema.version == schema.V1)
                {
                    foreach (RuleDestination destination in node.RuleDests)
                        this.ProcessDependency(container, source, destination, result, node);
                    return;
                }

                // Under V2 only SchemaV2 rule details are processed; a plain RuleDetails under V2
                // applies nothing.
                var v2Node = node as UI_Engine.SchemaV2.RuleDetails;
                if (Config.schema.version == schema.V2 && v2Node != null)
                {
                    if (v2Node.RuleNode.Name == "actions")
                    {
                        // Each action may carry its own condition; one without takes the rule's result
                        foreach (RuleDestination destination in node.RuleDests)
                        {
                            bool actionResult = result;
                            if (destination.RuleNode != null && destination.RuleNode.Attributes != null)
                            {
                                // Example: with a rule result of false, an action whose cond
                                // evaluates to true is still applied with true.
                                XmlAttribute condition = destination.RuleNode.Attributes["cond"];
                                if (condition != null)
                                    actionResult = v2Node.Evaluate(condition.Value, container.GetBeans());
                            }
                            this.ProcessDependency(container, source, destination, actionResult, node);
                        }
                        return;
                    }

                    // Any other V2 rule node applies its result to the first destination only.
                    if (node.RuleDests.Length > 0)
                        this.ProcessDependency(container, source, node.RuleDests[0], result, node);
                }
            }
        }

        private void ProcessDependency(ILeafContainer container, string source, RuleDestination destination, bool result, RuleDetails node)
        {
            // Every path ends here, handing the destination's ActionType, the source id, the
            // result and the configuration to the container.
            container.ApplyRule(destination.ActionType, source, destination, result, node, Config);
        }


    }
}
