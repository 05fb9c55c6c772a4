/*
 * A table cell, drawn as a bordered rectangle with its label, placed at the grid row and column
 * read from XML, and carrying a value. A single left click opens an AddEditWindow for the array
 * parameter named by Ref. If an array item holds a grouped integer equal to the cell's value, the
 * dialog edits that item; otherwise it adds a new one, pre-filled where possible with an enum bean
 * for the cell's value. When the dialog closes with OK, its beans become a new ArrayItem that is
 * added to the ObservableArray or replaces the edited item; a failed unique check cancels the
 * close. editedObject carries the add-or-edit choice from the click handler to the Closing
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using UI_Engine;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    class Cell : Grid
    {
        internal string Ref {get; private set;}
        readonly string _label;
        object _value;
        readonly Configuration _config;
        readonly XmlNode _tableNode;
        /// <summary>
        /// Snapshot of the item being edited, or null when the dialog was opened to add;
        /// window_Closing uses it to pick between AddItem and EditItem.
        /// </summary>
        ExpandoObject editedObject = null;

        /// <summary>
        /// Row and Column are stored as Grid attached properties on this cell.
        /// </summary>
        private Cell(string label, int row, int column, object value)
        {
            _value = value;
            _label = label;
            Row = row;
            Column = column;
            Background = Brushes.White;
            MouseDown += Cell_MouseDown;
        }

        void Cell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)//both left button and button click count should be 1
            {
                // Cells whose Ref has no configured value do nothing when clicked; a value that is
                // not an ArrayParam throws below.
                if (!Config.Values.ContainsKey(Ref))
                {
                    return;
                }
                Bean refBean = Config.Values[Ref];
                if (refBean.ParamType == ParamType.ArrayParam)
                {
                    ArrayElement elements = refBean.Value as ArrayElement;
                    if (elements != null)
                    {
                        // Both sides go through Convert.ToInt32, so a cell value of "3" matches an
                        // item holding a grouped integer of 3.
                        ArrayItem element = elements.Where(x => x.Any(y => y is ObservableGroupedInteger && Convert.ToInt32((y as ObservableGroupedInteger).Value.Value) == Convert.ToInt32(Value))).FirstOrDefault();
                        AddEditWindow window = new AddEditWindow()
                        {
                            Owner = Search.ParentWindow(this),
                            Config = Config,
                            TableNode = TableNode,
                        };
                        window.Closing += window_Closing;
                       // Edit mode: the dialog's values are replaced with the item's own beans,
                       // keyed by RefId.
                       if (element != null)
                        {
                            editedObject = element.ToDynamicObject(Config);
                            window.Type = AddEditType.Edit;
                            window.Values.Clear();
                            foreach (Bean childBean in element)
                                window.Values.Add(childBean.RefId, childBean);
                        }
                        else
                        {
                            // Add mode walks from the cell's param to its common struct, then to
                            // the struct's first UnionParam member and that member's first variant
                            // ref, which must name an enum. The enum element whose value equals
                            // the cell value as Int64 becomes a pre-filled bean. If Ref has no
                            // param or the first variant ref is not a common, the dialog opens
                            // without it; other mismatches throw.
                            editedObject = null;
                            if (Config.Params.ContainsKey(Ref))
                            {
                                Param cellParam = Config.Params[Ref];
                                if (Config.Commons.ContainsKey(cellParam.Ref))
                                {
                                    DxuStruct dxuStruct = Config.Commons[cellParam.Ref] as DxuStruct;
                                    if (dxuStruct != null)
                                    {
                                        Param referencedParam = dxuStruct.Get
                                            .Where(x => x.Type == ParamType.UnionParam).FirstOrDefault();
                                        if (referencedParam != null)
                                        {
                                            if (referencedParam.VariantRefs[0].Count()==0)
                                                throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                                            if (Config.Commons.ContainsKey(referencedParam.VariantRefs[0]))
                                            {
                                                DxuEnum enumElement = Config.Search.DxuEnumFromId(referencedParam.VariantRefs[0]);
                                                if (enumElement != null)
                                                {
                                                    DxuEnumElement enumEle = enumElement.Get
                                                        .Where(x => x.Value == Convert.ToInt64(Value))
                                                        .Select(x => x)
                                                        .FirstOrDefault();
                                                    
                                                    Bean bean = Config.ConstructBean(referencedParam.Id, enumEle.Value.ToString());
                                                    window.Values.Add(referencedParam.Id, bean);
                                                }
                                                else
                                                    throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                                            }
                                        }
                                        else
                                            throw new InvalidXmlException("The XML does not match the DXU XML Schema");

                                    }
                                    else
                                        throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                                }
                                else
                                    throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                            }
                            window.Type = AddEditType.Add;
                        }
                        // Blocks until the dialog closes; window_Closing has already run by the
                        // time this returns.
                        window.ShowDialog();
                    }
                }
                else
                {
                    throw new InvalidXmlException("The XML does not match the DXU XML Schema");
                }
            }
        }

        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AddEditWindow window = sender as AddEditWindow;
            if (window != null && window.DialogResult == true)
            {
                ObservableArray observableArray = Config.Values[Ref] as ObservableArray;
                if (observableArray != null)
                {
                    ArrayItem newObject = new ArrayItem();
                    // The new item holds the dialog's beans in the order of its values dictionary.
                    newObject.AddRange(window.Values.Values);

                    bool isSuccess;
                    // editedObject is set only when the dialog was opened on an existing item.
                    if (editedObject == null)
                        isSuccess = observableArray.AddItem(newObject);
                    else

                        isSuccess = observableArray.EditItem(ArrayItem.fromDynamicObject(editedObject), newObject);
                    // Setting Cancel keeps the dialog open after a unique constraint failure;
                    // DialogResult is reset to null and a message says whether adding or editing
                    // failed.
                    if (!isSuccess)
                    {
                        e.Cancel = true;
                        window.DialogResult = null;
                        MessageBox.Show(string.Format("Cannot {0} data. Unique Constraint failed.", editedObject == null ? "add" : "edit"));
                    }
                }
            }
        }

        /// <summary>
        /// Label, row, column and value come from the node's attributes of those names; row and
        /// column must parse as Int32. The rectangle is added before the text so the label draws on
        /// top of the border.
        /// </summary>
        internal Cell(string Ref, XmlNode node, XmlNode tableNode, Configuration config)
            : this(node.Attributes["label"].Value, Convert.ToInt32(node.Attributes["row"].Value), Convert.ToInt32(node.Attributes["column"].Value), node.Attributes["value"].Value)
        {
            _tableNode = tableNode;
            this.Ref = Ref;
            _config = config;
            Rectangle rect = new Rectangle()
            {
                Stroke = Brushes.Black,
                Fill = Brushes.Transparent
            };
            TextBlock textBlock = new TextBlock()
            {
                Text = this.Label,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            Children.Add(rect);
            Children.Add(textBlock);
        }

        /// <summary>
        /// Held as read from XML and compared numerically when the cell is clicked.
        /// </summary>
        public object Value { get { return _value; } set { _value = value; } }
        public string Label { get { return _label; } }
        public int Row
        {
            get
            {
                return GetRow(this);
            }
            set
            {
                SetRow(this, value);
            }
        }
        private XmlNode TableNode
        {
            get
            {
                return _tableNode;
            }
        }
        public Configuration Config { get { return _config; } }


        public int Column
        {
            get
            {
                return GetColumn(this);
            }
            set
            {
                SetColumn(this, value);
            }
        }
    }
}
