/*
 * A two-column grid of leaf controls that also applies rule actions to them. Each XML element is
 * parsed by the configuration's schema and placed in new rows. Frame, table, accordion and grid
 * elements span both columns, and a grid element gets a label row above it. Any other element gets
 * a JustLabel in column 0 and the control in column 1. Revision, reset and undo fan out to every
 * child that is an IDxuElement. ApplyRule first checks any cond on enclosing actions nodes, then
 * enables, disables, clears, clamps or switches the variant of children found by id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.SchemaV2;
using System.Xml;
using System.Collections.Generic;
namespace UI_Engine.UI
{
    /// <summary>
    /// This grid is for displaying LeafElements of the DXUUnion
    /// </summary>
    class LeafElements : DynamicGrid, ITrackable,ILeafContainer
    {

        public LeafElements()
        {
         
            AddColumn();
            AddColumn();
            ContextMenu = null;
        }

        /// <summary>
        /// Takes the two columns of the parameterless constructor, then adds a row per element.
        /// </summary>
        internal LeafElements(XmlNodeList leafElements, Configuration config) : this()
        {
            // A null or empty list adds no rows; the two columns still exist.
            if (leafElements != null && leafElements.Count > 0)
            {
                foreach (XmlNode node in leafElements)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        AddElement(node, config);
                    }
                }
            }
        }

        /// <summary>
        /// NextRow is read once per row used: twice for a GridElement, whose label takes the first
        /// row and the grid the next.
        /// </summary>
        private void AddElement(IBranchElement element, Configuration config)
        {
            int row = NextRow;

            // Every element passed here must be a UIElement, since SetValue is called on this
            // cast.
            UIElement elem = element as UIElement;
          

            // These container elements take the full width instead of a label and control pair.
            if (element is FrameElement || element is TableElement || element is AccordionElement || element is GridElement)
            {
                
                if (element is GridElement)
                {
                    JustLabel label = new JustLabel(element.DxuId.Id, config);
                    label.SetValue(Grid.RowProperty, row);                // Here we set the row for the control
                    label.SetValue(Grid.ColumnProperty, 0);
                    Children.Add(label);
                    row = NextRow;
                }
                elem.SetValue(Grid.RowProperty, row);                // Here we set the row for the control
                elem.SetValue(Grid.ColumnProperty, 0);
                elem.SetValue(Grid.ColumnSpanProperty, 2);
               
                Children.Add(elem);

                // This will now span two columns
            }
            else
            {
                // The label carries the element's id, so rule actions that match by id reach the
                // label as well as the control.
                JustLabel label = new JustLabel(element.DxuId.Id, config);

                label.SetValue(Grid.RowProperty, row);                // Here we set the row for the control
                label.SetValue(Grid.ColumnProperty, 0);
              


                elem.SetValue(Grid.RowProperty, row);                 // Here we set the row for the control
                elem.SetValue(Grid.ColumnProperty, 1);
                


                Children.Add(label);
                Children.Add(elem);
                // Elements that can hold a label are given this one, then have font and colour
                // checked now that the label exists.
                ILableable labelElement = element as ILableable;

                if (labelElement != null)
                {
                    labelElement.LabelElement = label;
                    if (labelElement.LabelElement != null)
                    {
                        UIHelper.CheckFont(element as ILeafElement);
                        UIHelper.CheckColor(element as ILeafElement);
                    }
                }
            }
        }

       /// <summary>
       /// Moves an existing label and control pair to the top: both are removed, every remaining
       /// child is shifted down one row, and the pair is added back at row 0. For example, children
       /// in rows 0 and 1 move to rows 1 and 2.
       /// </summary>
       public void AddElement(UIElement uiElement, JustLabel textBlock)
        {
            int row = NextRow;
            // first take string, and swap with checkbox


            Children.Remove(textBlock);
            Children.Remove(uiElement);


            textBlock.SetValue(Grid.RowProperty, 0);                // Here we set the row for the control
            textBlock.SetValue(Grid.ColumnProperty, 0);

            uiElement.SetValue(Grid.RowProperty, 0);                // Here we set the row for the control
            uiElement.SetValue(Grid.ColumnProperty, 1);

            // The pair must be removed before this loop, otherwise it would be shifted down too.
            foreach (UIElement item in Children)
            {
                int r = Convert.ToInt32(item.GetValue(Grid.RowProperty));
                item.SetValue(Grid.RowProperty, (r+1));
            }
         

            Children.Add(textBlock);
            Children.Add(uiElement);
           
           
        }

        /// <summary>
        /// Non-element nodes, and nodes the schema does not turn into an element, are skipped.
        /// </summary>
        public virtual void AddElement(XmlNode node, Configuration config)
        {
            if (node != null && node.NodeType == XmlNodeType.Element)
            {
              IBranchElement element = config.schema.ParseLeafElement(node, config);

                if (element != null)
                {
                    AddElement(element, config);
                }
            }
        }

        #region ITrackable

        public bool IsRevised
        {
            get
            {
                foreach (UIElement item in Children)
                {
                    IDxuElement element = item as IDxuElement;
                    // True as soon as one child reports a revision; labels always report false.
                    if (element != null && element.IsRevised)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void ResetValue()
        {
            foreach (UIElement item in Children)
            {
                IDxuElement element = item as IDxuElement;
                if (element != null)
                {
                    element.ResetValue();
                }
            }
        }

        public void UndoChanges()
        {
            foreach (UIElement item in Children)
            {
                IDxuElement element = item as IDxuElement;
                if (element != null)
                {
                    element.UndoChanges();
                }
            }
        }

        #endregion

        /// <summary>
        /// Collects, in child order, the beans of leaf children that have one; SchemaV2 conditions
        /// are evaluated against this array.
        /// </summary>
        public Bean[] GetBeans()
        {
            List<Bean> items = new List<Bean>();
            foreach (UIElement item in Children)
            {
                ILeafElement element = item as ILeafElement;
                if (element != null && element.Bean != null)
                {
                    items.Add(element.Bean);
                }
            }

            return items.ToArray();
        }

        #region ILeafContainer

        /// <summary>
        /// Walks up from a rule node through enclosing actions nodes. It returns null when the
        /// direct parent is not actions, has no cond, or the rule is not SchemaV2. Otherwise it
        /// returns the cond evaluated against this grid's beans, ANDed with the result one level up
        /// when that level is also actions. For example, cond true inside an actions whose parent
        /// actions has cond false gives false.
        /// </summary>
        private bool? CheckParentCond(XmlNode ruleNode, RuleDetails rule, bool result)
        {
            if (ruleNode != null && ruleNode.ParentNode != null &&
                string.Equals(ruleNode.ParentNode.Name, "actions"))
            {
                XmlNode destinationNode = ruleNode.ParentNode;
                if (destinationNode.Attributes != null)
                {
                    XmlAttribute condAttrib;
                    if ((condAttrib = destinationNode.Attributes["cond"]) != null &&
                        rule is SchemaV2.RuleDetails)
                    {
                      
                        result = (rule as SchemaV2.RuleDetails).Evaluate(condAttrib.Value, GetBeans());
                        // A parent actions node without its own cond yields null, and the current
                        // result stands alone.
                        if (destinationNode.ParentNode != null &&
                            string.Equals(destinationNode.ParentNode.Name, "actions"))
                        {
                            bool? parent = CheckParentCond(destinationNode, rule, result);

                            if (parent.HasValue)
                            {
                                 return result && parent.Value; 
                            }
                            else
                            {
                                return result;
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        public void ApplyRule(ActionTypes ActionType, string sourceId,RuleDestination destination, bool result, RuleDetails node, Configuration config)
        {
            string refernce = destination.RefId;

            // A null result means no cond applies and the action runs. For SchemaV2 rules, a false
            // result returns before any action.
            bool? parentCheckResult = CheckParentCond(destination.RuleNode, node, result);

            if (node is SchemaV2.RuleDetails && parentCheckResult.HasValue)
            {

               
                bool? NotResult = !parentCheckResult;

                if (NotResult == true)
                {
                    return;
                }
            }

            switch (ActionType)
            {
                // Toggles matching children: disabled while result is true, enabled when false.
                // The JustLabel shares the id, so the label follows its control.
                case ActionTypes.DISABLE:
                    foreach (UIElement item in Children)
                    {
                        IDxuElement element = item as IDxuElement;
                        if (element != null && string.Equals(element.DxuId.Id, refernce))
                        {
                            item.IsEnabled = !result;
                          
                        }
                      
                    }

                    break;

                // Toggles every IDxuElement child except those whose id is one of the rule's
                // sources, so the controls driving the rule, and their labels, stay usable.
                case ActionTypes.DISABLEALL:
                    foreach (UIElement item in Children)
                    {
                        IDxuElement element = item as IDxuElement;
                        bool haveSource = false;
                        if (element != null)
                        {
                            foreach (string ruleSource in node.Source)
                            {
                                if (ruleSource.Equals(element.DxuId.Id)) { haveSource = true; }
                            }

                            if (element != null && !haveSource) { item.IsEnabled = !result; }
                        }
                    }
                    break;

                // Like DISABLE, but the value is also cleared when result turns true; re-enabling
                // does not bring it back.
                case ActionTypes.BLANK:
                    foreach (UIElement item in Children)
                    {
                        IDxuElement element = item as IDxuElement;
                        if (element != null && string.Equals(element.DxuId.Id, refernce))
                        {
                            item.IsEnabled = !result;
                          
                            if (result)
                            {
                                element.ClearValueAction();
                            }
                          
                        }
                    }
                    break;
                // Clears every matching child, whether result is true or false.
                case ActionTypes.CLEAR:
                    foreach (UIElement item in Children)
                    {
                        IDxuElement element = item as IDxuElement;
                        if (element != null && string.Equals(element.DxuId.Id, refernce))
                        {
                            element.ClearValueAction();
                        }
                    }
                    break;


                // Acts only when the source and destination ids differ and both resolve to a
                // slider or spin element. V1 raises the source to at least the destination's
                // value, and V2 raises the destination to at least the source's value. For
                // example, under V2 with source 5 and destination 3 the destination becomes 5,
                // while a destination of 7 stays.
                case ActionTypes.RANGE_MIN:
                    if (sourceId != null && refernce != null && !string.Equals(sourceId, refernce))
                    {
                        IDxuElement source = FindElementById(sourceId);
                        IDxuElement destinationRange = FindElementById(refernce);

                        decimal? sourceValue = GetValue(source);
                        decimal? rangeValue = GetValue(destinationRange);

                        if (sourceValue.HasValue && rangeValue.HasValue && source != null && destinationRange != null)
                        {
                            switch (config.schema.version)
                            {
                                case schema.V1:
                                    SetMinimumValue(source, rangeValue);
                                    break;
                                case schema.V2:
                                    SetMinimumValue(destinationRange, sourceValue);
                                    break;
                            }

                        }
                    }
                    break;

                // Mirror of RANGE_MIN: the value is lowered to at most the other's, on the source
                // for V1 and on the destination for V2. Other schema versions change nothing.
                case ActionTypes.RANGE_MAX:
                    if (sourceId != null && refernce != null && !string.Equals(sourceId, refernce))
                    {
                        IDxuElement source = FindElementById(sourceId);
                        IDxuElement destinationRange = FindElementById(refernce);

                        decimal? sourceValue = GetValue(source);
                        decimal? rangeValue = GetValue(destinationRange);

                        if (sourceValue.HasValue && rangeValue.HasValue && source != null && destinationRange != null)
                        {
                            switch (config.schema.version)
                            {
                                case schema.V1:
                                    SetMaximumValue(source, rangeValue);
                                    break;
                                case schema.V2:
                                    SetMaximumValue(destinationRange, sourceValue);
                                    break;
                            }
                        }
                    }
                    break;
                // Only SchemaV2 rules with result true and a variant attribute switch a union
                // combo or options element. A missing value attribute passes -1, and a non-numeric
                // one makes long.Parse throw.
                case ActionTypes.SELECT:
                    if (result)
                    {
                        if (node is SchemaV2.RuleDetails)
                        {
                            XmlAttribute variantAttribute = destination.RuleNode.Attributes["variant"];
                            XmlAttribute valueAttribute = destination.RuleNode.Attributes["value"];
                            if (variantAttribute != null)
                            {
                                IDxuElement destinationElement = FindElementById(refernce);
                                if (destinationElement != null)
                                {
                                    SchemaV2.UnionCombo unionCombo = destinationElement as SchemaV2.UnionCombo;
                                    SchemaV2.OptionsElement options = destinationElement as SchemaV2.OptionsElement;
                                    long value;

                                    if (valueAttribute != null)
                                    {
                                        value = long.Parse(valueAttribute.Value);
                                    }
                                    else
                                    {
                                        value = -1;
                                    }

                                    if (unionCombo != null)
                                    {
                                        unionCombo.ChangeVariant(variantAttribute.Value, value);
                                    }
                                    else if (options != null)
                                    {

                                        options.ChangeVariant(variantAttribute.Value, value);

                                    }
                                }


                            }
                        }
                    }
                    break;
                // SET is accepted and does nothing here.
                case ActionTypes.SET:
                    break;

            }
        }

        /// <summary>
        /// Null for anything other than a slider or spin element, which makes the range actions
        /// skip.
        /// </summary>
        private decimal? GetValue(IDxuElement source)
        {
            if (source != null)
            {
                if (source is SliderElement)
                {
                    return ((SliderElement)source).Value;
                }
                else if (source is SpinElement)
                {
                    return ((SpinElement)source).Value;
                }
            }


            return null;
        }

        /// <summary>
        /// Only raises: a value already at or above the given minimum is left unchanged.
        /// </summary>
        private void SetMinimumValue(IDxuElement destination, decimal? value)
        {
            if (destination != null && value.HasValue)
            {
                if (destination is SliderElement)
                {
                    SliderElement slider = destination as SliderElement;

                    if (slider.Value < value.Value)
                    {
                        slider.Value = value.Value;
                    }
                }
                else if (destination is SpinElement)
                {
                    SpinElement spin = destination as SpinElement;

                    if (spin.Value < value.Value)
                    {
                        spin.Value = value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Only lowers: a value already at or below the given maximum is left unchanged.
        /// </summary>
        private void SetMaximumValue(IDxuElement destination, decimal? value)
        {
            if (destination != null && value.HasValue)
            {
                if (destination is SliderElement)
                {
                    SliderElement slider = destination as SliderElement;

                    if (slider.Value > value.Value)
                    {
                        slider.Value = value.Value;
                    }
                }
                else if (destination is SpinElement)
                {
                    SpinElement spin = destination as SpinElement;

                    if (spin.Value > value.Value)
                    {
                        spin.Value = value.Value;
                    }
                }
            }
        }

       /// <summary>
       /// Returns the first matching non-label child, searching inside options elements along the
       /// way. Children are checked in order, so a match nested in an earlier options element wins
       /// over a later direct child. Null when nothing matches.
       /// </summary>
       internal IDxuElement FindElementById(string id)
        {
            foreach (UIElement child in Children)
            {
                IDxuElement element = child as IDxuElement;
                if (element != null && string.Equals(element.DxuId.Id, id) && !(element is JustLabel))
                {
                    return element;
                }
                else if (element is SchemaV2.OptionsElement)
                {
                    element = (element as SchemaV2.OptionsElement).FindChild(id);
                    if (element != null)
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        public Node Parent { get; set; }

        /// <summary>
        /// Returns the element itself if it is a leaf container, otherwise climbs the logical
        /// Parent chain of framework elements. Null when the chain ends or reaches an object that
        /// is not a FrameworkElement.
        /// </summary>
        public static ILeafContainer GetLeafContainer(object element)
        {
            if (element == null)
            {
                return null;
            }

            if (element is ILeafContainer)
            {
                return (ILeafContainer)element;
            }

            if (element is FrameworkElement)
            {
                return GetLeafContainer(((FrameworkElement)element).Parent);
            }

            return null;
        }

        #endregion
    }
}
