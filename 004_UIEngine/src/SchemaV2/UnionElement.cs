/*
 * A user control for a union param that keeps one child element per variant and shows the default
 * variant's child. All children are built from the same XML node, and only a combo node yields
 * one, a ComboElement. The leaf members read their value and container from whichever child
 * currentVariant selects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.UI;
using System.Xml;
using DataType = System.Int64;

namespace UI_Engine.SchemaV2
{
    class UnionElement : UserControl, ILeafElement
    {
        private readonly Configuration _config;
        private readonly DynamicGrid externalFrame = new DynamicGrid();
        /// <summary>
        /// Child elements keyed by variant name.
        /// </summary>
        private readonly Dictionary<string, UIElement> elements = new Dictionary<string, UIElement>();
        /// <summary>
        /// Key into elements for the child whose data the leaf members use.
        /// </summary>
        private string currentVariant;

        private readonly UI_Engine.Param param;

        private UnionElement(string reference, Configuration config)
        {
            DxuId = new DxuId(reference, true);
            _config = config;

            VerticalAlignment = VerticalAlignment.Center;


            CheckRules = true;
            param = _config.Search.ParamFromId(reference);
        }

        public UnionElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value, config)
        {
            // The ref is looked up again in Params and cast to the SchemaV2 Param, which carries
            // the variants.
            var unionParam = _config.Params[node.Attributes["ref"].Value] as Param;

            foreach (var item in unionParam.possibleVariants.Keys)
            {
                // The variant name from possibleVariants keys the child and is also handed to it
                // as its reference.
                elements[unionParam.possibleVariants[item]] = ParseLeaf(node, unionParam.possibleVariants[item]);
            }
            currentVariant = unionParam.DefaultVariant;
            // Only this child is placed in the grid.
            externalFrame.Children.Add(elements[currentVariant]);
            _label = _config.I18N.GetLabel(param.Id, Param.Label);
            Content = externalFrame;
        }

        /// <summary>
        /// Any node name other than combo gives null.
        /// </summary>
        private UIElement ParseLeaf(XmlNode node, string reference)
        {
            var nodeName = node.Name;
            if (String.Equals(nodeName, "combo"))
            {
                return new ComboElement(reference, _config);
            }
            else
                return null;
        }

        #region ILeafElement

        /// <summary>
        /// For a combo child this is the union's own param, which the bean built below carries;
        /// otherwise it is the child's param.
        /// </summary>
        public UI_Engine.Param Param => Bean?.Param;

        /// <summary>
        /// For a combo a fresh container is built on every read, around the child combo's own bean,
        /// so IsRevised, ResetValue and UndoChanges act on the child's data.
        /// </summary>
        public BeanContainer BeanContainer
        {
            get
            {
                var ile = elements[currentVariant] as ILeafElement;
                if (ile is ComboElement)
                {
                    return new EnumContainer(ile.Bean);
                }
                return ile.BeanContainer;
            }
        }

        public Bean Bean
        {
            get
            {
                var ile = elements[currentVariant] as ILeafElement;
                if (ile is ComboElement)
                {
                    // Builds a new bean on each read, under the union's param, with the child's
                    // current enum value as both the value and the original.
                    return new ObservableBean<EnumValue>(param, ile.Bean.Value as EnumValue, ile.Bean.Value as EnumValue);
                }
                return ile.Bean;
            }
        }

        public bool CheckRules { get; set; }

        public bool IsRevised => BeanContainer.IsRevised;


        public void ResetValue()
        {
            BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }
        #endregion

        #region notes

        public string Note => (_config.Notes.ContainsKey(DxuId.Id)) ? _config.Notes[DxuId.Id] : null;

        public void OnNoteChanged()
        {
            ToolTip = Note;
        }
        #endregion

        public UI_Engine.Configuration Config => _config;

        public DxuId DxuId { get; private set; }

        public JustLabel LabelElement { get; set; }

        public void ClearValueAction()
        {
            // Points the leaf members back at the default variant's child; the child shown in the
            // grid is not touched here.
            currentVariant = param.DefaultVariant; 
        }


        public string Label => _label;
        readonly string _label;
    }
}
