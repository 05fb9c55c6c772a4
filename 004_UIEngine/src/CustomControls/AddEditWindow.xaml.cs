/*
 * Dialog that builds input controls from a table XML node, fills them from Values and, on OK,
 * gathers the edited beans back into Values. The owner sets TableNode, Config, Type and Values
 * before calling ShowDialog. On Loaded the window adds one control per element child of TableNode,
 * loads Values into those controls, clears Values and appends OK and Cancel buttons. OK rebuilds
 * Values by walking the control tree, keyed by each leaf's DxuId.Id, and sets DialogResult to
 * true, which closes the dialog. If TableNode is null, is not named "table" or has no children,
 * the dialog closes at once with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Linq;
using UI_Engine.UI;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for AddEditWindow.xaml
    /// </summary>
    public partial class AddEditWindow : Window
    {
        internal AddEditType Type;
        public Configuration Config { get; set; }
        public XmlNode TableNode;
        public AddEditWindow()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(AddEditWindow_Loaded);
        }

        /// <summary>
        /// Keyed by DxuId.Id. Before the window is shown it holds the initial values to load. After
        /// OK it holds the beans read from the controls. It is emptied right after loading, so a
        /// Cancel leaves it empty.
        /// </summary>
        internal readonly Dictionary<string, Bean> Values = new Dictionary<string, Bean>();

        private void AddEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (TableNode != null && String.Equals(TableNode.Name, "table") && TableNode.HasChildNodes)
            {
                foreach(XmlNode x in TableNode.ChildNodes)
                {
                    if(x.NodeType == XmlNodeType.Element)
                    {
                        MainGrid.AddElement(x, Config);
                    }
                }

                // This must run after every control has been added, because it matches controls to
                // Values by id.
                LoadValues(MainGrid.Children);

                // Only okButton_Click refills Values, so the owner never sees the initial values
                // again as a result.
                Values.Clear();

                Button ok = new Button();
                ok.Content = Properties.XmlResources.ok;
                ok.Width = 128;
                ok.Margin = new System.Windows.Thickness(25);
                ok.Click += new RoutedEventHandler(okButton_Click);

                Button cancel = new Button();
                cancel.Content = Properties.XmlResources.cancel;
                cancel.Width = 128;
                cancel.Margin = new System.Windows.Thickness(25);
                cancel.Click += new RoutedEventHandler(cancelButton_Click);

                // Places OK and Cancel on the row after the generated controls.
                AddElement(ok, cancel);
            }
            else
            {
                // The node cannot describe a table, so the dialog reports false and closes without
                // building any controls.
                this.DialogResult = false;
                this.Close();
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Values is rebuilt from scratch because PopulateValues uses Dictionary.Add, which
            // throws on a key that is already present.
            Values.Clear();
            PopulateValues(MainGrid.Children);
            // Closing the dialog fires its Closing event, and DxuTable's handler can cancel the
            // close if the table rejects the row.
            this.DialogResult = true;
        }

        /// <summary>
        /// Recursively pushes the values in Values into the controls of a collection, descending
        /// into frames. For an accordion, it selects the combo item whose VarientRef matches the
        /// stored GroupedObject, then loads the group shown in viewGrid. A leaf whose id is a key
        /// of Values takes that value. Otherwise the union values are searched for an inner bean
        /// with the same RefId; for example, a leaf with id "x" takes the value of a bean with
        /// RefId "x" inside a stored union. CheckRules is false during each assignment and is set
        /// back to true afterwards.
        /// </summary>
        private void LoadValues(UIElementCollection _collection)
        {
            // Values is empty when a new row has no preset values, and then nothing is loaded.
            if (Values.Count > 0)
            {
                foreach (UIElement _uiElement in _collection)
                {
                    //if FrameElement, recursive call
                    if (_uiElement is FrameElement)
                    {
                        if ((_uiElement as FrameElement).Grid.Children.Count != 0)
                        {
                            LoadValues((_uiElement as FrameElement).Grid.Children);
                        }
                    }

                    if (_uiElement is AccordionElement)
                    {
                        var accord = _uiElement as AccordionElement;

                        if (Values.ContainsKey(accord.DxuId.Id))
                        {
                            var editingParam = Values[accord.DxuId.Id];

                            for(int i = 0; i < accord.comboBox.Items.Count; i++)
                            {
                                var item = accord.comboBox.Items.GetItemAt(i) as ComboGroupItem;

                                if (item.Tag.VarientRef.Equals((editingParam.Value as GroupedObject).VarientRef))
                                {
                                    // When the match is already selected, SelectedIndex is left as
                                    // it is, so no selection change is raised.
                                    if(accord.comboBox.SelectedIndex == i)
                                    {
                                        break;
                                    }

                                    accord.comboBox.SelectedIndex = i;
                                    break;
                                }
                            }
                        }

                        //this call the load of the corresponding group of elements
                        LoadValues((accord.viewGrid.Children[0] as LeafElements).Children);
                    }

                    // This runs for every element, including an accordion, which PopulateValues
                    // also handles as a leaf.
                    ILeafElement leaf = _uiElement as ILeafElement;
                    if (leaf != null && Values.ContainsKey(leaf.DxuId.Id))
                    {
                        leaf.CheckRules = false;
                        leaf.Bean.Value = Values[leaf.DxuId.Id].Value;
                        leaf.CheckRules = true;
                    }
                    else if (leaf != null)
                    {
                        foreach(var val in Values)
                        {
                            if(val.Value.ParamType == ParamType.UnionParam)
                            {
                                ArrayItem group = null;
                                // Where the union payload sits depends on the schema version: V1
                                // wraps it in GroupedObject and V2 in SchemaV2.UnionObject. For
                                // UNKNOWN, group stays null and the entry is skipped.
                                if (Config.schema.version == schema.V1)
                                {
                                    group = (val.Value.Value as GroupedObject).Value as ArrayItem;
                                }
                                else if(Config.schema.version == schema.V2)
                                {
                                    group = ((val.Value.Value as SchemaV2.UnionObject).Value as ArrayItem);
                                }

                                if(group != null)
                                {
                                    Bean innerBean = group.Where(x => x.RefId.Equals(leaf.DxuId.Id)).FirstOrDefault() as Bean;
                                
                                    if(innerBean != null)
                                    {
                                        leaf.CheckRules = false;
                                        leaf.Bean.Value = innerBean.Value;
                                        leaf.CheckRules = true;

                                        // Stops at the first union that holds a bean with this
                                        // leaf's id.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the control tree and adds each leaf's Bean to Values under its DxuId.Id, visiting
        /// frame contents first. For an accordion, the beans of the group selected in its combo box
        /// are wrapped in a new GroupedObject and assigned to the accordion's own bean. No
        /// selection, or a group without beans, throws InvalidXmlException.
        /// </summary>
        private void PopulateValues(UIElementCollection _collection)
        {
            foreach (UIElement _uiElement in _collection)
            {
                if (_uiElement is FrameElement)
                {
                    if ((_uiElement as FrameElement).Grid.Children.Count != 0)
                    {
                        PopulateValues((_uiElement as FrameElement).Grid.Children);
                    }
                }

                // This cast is taken before the accordion branch because that branch writes the
                // grouped beans through the accordion's own leaf interface.
                var leaf = _uiElement as ILeafElement;

                if (_uiElement is AccordionElement)
                {
                    var accord = _uiElement as AccordionElement;

                    var combo = accord.comboBox.SelectedItem as ComboGroupItem;

                    if (combo == null)
                    {
                        throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                    }

                    // accords maps each VarientRef to its group of controls, and only the beans of
                    // the selected group are collected.
                    var innerCol = accord.accords[combo.Tag.VarientRef].Children;

                    ArrayItem groupBeans = new ArrayItem();

                    foreach (var child in innerCol)
                    {
                        var inner = child as ILeafElement;

                        if (inner != null && inner.Bean != null)
                        {
                            groupBeans.Add(inner.Bean);
                        }
                    }

                    if (groupBeans.Count != 0)
                    {
                        leaf.Bean.Value = new GroupedObject((leaf.Bean.Value as GroupedObject).VarientRef, groupBeans);
                    }
                    else
                    {
                        throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                    }
                }

                // Two leaves with the same id would make Add throw.
                if (leaf != null && leaf.Bean != null)
                {
                    Values.Add(leaf.DxuId.Id, leaf.Bean);
                }
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Both elements get the same row, MainGrid.NextRow. The first goes in column 0 and the
        /// second in column 1, so OK sits left of Cancel.
        /// </summary>
        private void AddElement(UIElement textBlock, UIElement textBox)
        {
            int row = this.MainGrid.NextRow;
            textBlock.SetValue(Grid.RowProperty, row);
            textBlock.SetValue(Grid.ColumnProperty, 0);
            textBox.SetValue(Grid.RowProperty, row);
            textBox.SetValue(Grid.ColumnProperty, 1);

            this.MainGrid.Children.Add(textBlock);
            this.MainGrid.Children.Add(textBox);
        }
    }
}
