/*
 * A UserControl that shows a structure value as a grid of child editors, built from the children
 * of a structview XML node. The constructor takes the ObservableArray stored for the node's ref,
 * or makes a new one from the parameter, then adds a child element to MainGrid for each XML
 * element child. The array's first entry holds the member Beans; they are indexed by RefId and
 * passed to LoadValues. LoadValues walks frames and accordions recursively, copies each stored
 * value into the matching child's Bean, then rebuilds that first entry from the resulting Beans.
 * On its own value changes the element only refreshes label styling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Windows;
using UI_Engine.SchemaV2;

namespace UI_Engine.UI
{
    class StructElement : UserControl, ILeafElement, IBranchElement, IDxuElement, ITrackable, ILableable, IValueChangeListener<ArrayElement>
    {
        #region Members
        private readonly Configuration _config;
        /// <summary>
        /// Holds the whole array, but only index 0 is read and written here.
        /// </summary>
        private readonly ArrayContainer _value;
        private readonly string _label;
        /// <summary>
        /// Holds the child editors; LoadValues and ClearValueAction both work on its children.
        /// </summary>
        private readonly LeafElements MainGrid;
        private readonly System.Xml.XmlNode _StructNode;
        #endregion

        #region Properties

        #region From ILeafElement
        public DxuId DxuId { get; private set; }
        #endregion

        #region From ILabelable
        public JustLabel LabelElement { get; set; }

        public string Label { get { return _label; } }
        #endregion

        #endregion

        #region Constructors
        //This Depending on any XML node use with reference attribute
        private StructElement(string reference, Configuration config)
        {
            MainGrid = new LeafElements();
            this.Content = MainGrid;

            this.DxuId = new DxuId(reference, true);
            _config = config;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Margin = new Thickness(AppConsts.GROUP_MARGIN);
            this.Padding = new Thickness(AppConsts.GROUP_PADDING);
            CheckRules = true;

            // Reusing the stored array keeps elements with the same id in step. The cast requires
            // the stored value to be an ObservableArray.
            if (Config.Values.ContainsKey(this.DxuId.Id))
            {
                _value = new ArrayContainer((ObservableArray)Config.Values[this.DxuId.Id]);
            }
            else
            {
                // When nothing is stored for the id, a new ObservableArray is built from the
                // parameter and its UniqueRefs.
                Param param = Config.Search.ParamFromId(reference);
                _value = new ArrayContainer(new ObservableArray(param, null, null, param.UniqueRefs));
            }
        }
        internal StructElement(System.Xml.XmlNode node,Configuration config) : this(node.Attributes["ref"].Value, config)
        {
            // _StructNode must be set before the StructNode test below; the private constructor
            // leaves it null.
            _StructNode = node;
            // This element's label is always the empty string.
            _label = "";
            Loaded += StructElement_Loaded;
            // bindValue runs before any children are added, so its colour, font and dependency
            // checks see only this element.
            bindValue();
            // Only a structview node that has children is expanded; for anything else the grid
            // stays empty. The type test also excludes a null node.
            if (StructNode is System.Xml.XmlNode && string.Equals(StructNode.Name, "structview") && StructNode.HasChildNodes)
            {
                foreach (System.Xml.XmlNode tempStruct in StructNode.ChildNodes)
                {
                    // Text, comment and whitespace nodes are skipped.
                    if (tempStruct.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        MainGrid.AddElement(tempStruct, Config);
                    }
                }
                Dictionary<string, Bean> dictionary = new Dictionary<string, Bean>();
                // With an empty array, the children keep their own initial values and LoadValues
                // is not called.
                if (_value.Value.Count == 0)
                {
                    return;
                }
                // Dictionary.Add throws on a repeated key, so the RefIds in the first entry must
                // be unique.
                foreach (Bean tempBean in _value.Value[0])
                {
                    dictionary.Add(tempBean.RefId, tempBean);
                }
                LoadValues(MainGrid.Children, dictionary);
            }
        }
        #endregion

        #region Events
        private void StructElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
            OnNoteChanged();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Fills leaf children from Values by DxuId.Id. Frames are entered through their Grid. An
        /// accordion first selects the combo item whose VarientRef matches the stored grouped
        /// value, then its first view grid is searched. At the end, the dictionary's Beans become
        /// the new first array entry. Every recursive call rebuilds that entry too, and the
        /// outermost call writes last.
        /// </summary>
        private void LoadValues(UIElementCollection _collection, Dictionary<string, Bean> Values)
        {
            // An empty dictionary leaves both the children and the array untouched.
            if (Values.Count == 0)
            {
                return;
            }
            foreach (UIElement child in _collection)
            {
                if (child is FrameElement && (child as FrameElement).Grid.Children.Count != 0)
                {
                    LoadValues((child as FrameElement).Grid.Children, Values);
                }
                if (child is AccordionElement)
                {
                    AccordionElement tempChild = child as AccordionElement;
                    if (Values.ContainsKey(tempChild.DxuId.Id))
                    {
                        Bean tempBean = Values[tempChild.DxuId.Id];
                        for (int i = 0; i < tempChild.comboBox.Items.Count; i++)
                        {
                            if ((tempChild.comboBox.Items.GetItemAt(i) as ComboGroupItem).Tag.VarientRef.Equals((tempBean.Value as GroupedObject).VarientRef))
                            {
                                if (tempChild.comboBox.SelectedIndex == i)
                                {
                                    break;
                                }
                                tempChild.comboBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }

                    // The accordion's first view-grid child must be a LeafElements. Its children
                    // are searched with the same dictionary.
                    LoadValues((tempChild.viewGrid.Children[0] as LeafElements).Children, Values);
                }
                // On a direct match, the stored value is copied into the child's Bean, and that
                // Bean then replaces the dictionary entry. Example: entry "a" holds 5; child a's
                // Bean gets 5 and becomes the entry for "a", so the rebuilt array refers to the
                // child's own Bean.
                if (child is ILeafElement && Values.ContainsKey((child as ILeafElement).DxuId.Id))
                {
                    (child as ILeafElement).Bean.Value = Values[(child as ILeafElement).DxuId.Id].Value;
                    Values[(child as ILeafElement).DxuId.Id] = (child as ILeafElement).Bean;
                }
                else if (child is ILeafElement)
                {
                    // A leaf without a direct entry is looked for inside union members. The member
                    // list of a UnionParam Bean is read through GroupedObject under schema V1 and
                    // through UnionObject under V2. The first Bean whose RefId equals the child's
                    // id supplies the value, and the search stops.
                    foreach (var item in Values)
                    {
                        if (item.Value.ParamType == ParamType.UnionParam)
                        {
                            ArrayItem list = null;
                            if (_config.schema.version == schema.V1)
                            {
                                list = (item.Value.Value as GroupedObject).Value as ArrayItem;
                            }
                            else if (_config.schema.version == schema.V2)
                            {
                                list = (item.Value.Value as UnionObject).Value as ArrayItem;
                            }
                            if (list != null)
                            {
                                Bean uBean = list.Where(x => x.RefId.Equals((child as ILeafElement).DxuId.Id)).FirstOrDefault();
                                if (uBean != null)
                                {
                                    (child as ILeafElement).Bean.Value = uBean.Value;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The new entry lists the Beans in the dictionary's enumeration order.
            ArrayItem newArrayItemValue = new ArrayItem();
            foreach (Bean tempBean in Values.Values)
            {
                newArrayItemValue.Add(tempBean);
            }
            // Index 0 does not exist in an empty array, so nothing is written.
            if (_value.Value.Count == 0)
            {
                return;
            }
            _value.Value[0] = newArrayItemValue;
        }
        private void bindValue()
        {
            if (_value != null)
            {
                OnValueChanged(_value.Value, true);
                _value.RegisterListener(this);
            }

            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
        }
        #endregion

        #region Internal Properties
        internal System.Xml.XmlNode StructNode { get { return _StructNode; } }
        #endregion

        #region From IValueChangeListener
        /// <summary>
        /// Only styling is refreshed here; the child editors are not updated from the new array.
        /// </summary>
        public void OnValueChanged(ArrayElement newValue, bool isUndoAction)  //here isUndoAction decides if the change comes from the undo/redo action
        {
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
        }
        public void OnValueChanged(ArrayElement newValue)
        {
            OnValueChanged(newValue, false);
        }


        #endregion
        #region From ILeafElement
        public Param Param { get { if (Bean != null) { return Bean.Param; } return null; } }
        public BeanContainer BeanContainer { get { return _value; } }
        public Bean Bean { get { if (BeanContainer != null) { return BeanContainer.Bean; } return null; } }
        public bool CheckRules { get; set; }
        public bool IsRevised
        {
            get
            {
                return BeanContainer.IsRevised;
            }
        }

        public void ResetValue()
        {
            BeanContainer.ResetValue();
        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }
        #endregion


        #region From IDxuElement
        public string Note
        {
            get
            {
                // Returns null when Config.Notes has no entry for this id.
                if (Config.Notes.ContainsKey(DxuId.Id))
                {
                    return Config.Notes[DxuId.Id];
                }
                return null;
            }
        }
        public void OnNoteChanged()
        {
            ToolTip = Note;
        }
        #endregion

        #region Configuration
        public Configuration Config { get { return _config; } }
        #endregion

        #region ILeafElement From ClearValueAction
        /// <summary>
        /// Labels in the grid are passed over; only the editors are cleared.
        /// </summary>
        public void ClearValueAction()
        {
            // Only MainGrid's direct children are enumerated; each ILeafElement among them handles
            // its own clearing.
            foreach (ILeafElement tempObj in MainGrid.Children.OfType<ILeafElement>())
                tempObj.ClearValueAction();
        }
        #endregion
    }
}
