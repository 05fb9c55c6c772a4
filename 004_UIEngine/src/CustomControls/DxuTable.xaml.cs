/*
 * Abstract table control that lets the user add, edit and delete rows of a table parameter through
 * an AddEditWindow dialog. Subclasses supply the XML table node. Writes happen only when the
 * control is also an ILeafElement whose Bean is an ObservableArray. Add and Edit both seed the
 * dialog's Values with beans, cloned where possible, and hook window_Closing. That handler writes
 * the result into the array and cancels the close if the array rejects it. Row changes are
 * mirrored into the enum named by Param.EnumEqual, with column 1 as the label and column 0 as the
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Dynamic;
using System.ComponentModel;
using UI_Engine.UI;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for DxuTable.xaml
    /// </summary>
    internal abstract partial class DxuTable : UserControl
    {
        protected readonly Configuration configuration;
        /// <summary>
        /// Holds the row open in the edit dialog and is null while adding. The Edit click sets it,
        /// and window_Closing reads it to choose between AddItem and EditItem.
        /// </summary>
        ExpandoObject editedObject;

        internal abstract XmlNode TableNode { get; }

        protected DxuTable(Configuration config)
        {
            this.InitializeComponent();

            this.Margin = new System.Windows.Thickness(AppConsts.GROUP_MARGIN);
            this.Padding = new System.Windows.Thickness(AppConsts.GROUP_PADDING);
            
            configuration = config;
            this.TableGrid.Width = AppConsts.GRID_WIDTH;
            // No rows are selected yet, so this disables Edit and Delete.
            CheckButtons();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing this marks the dialog as an add, so window_Closing calls AddItem rather
            // than EditItem.
            editedObject = null;

            AddEditWindow window = new AddEditWindow();
            window.Owner = Search.ParentWindow(this);
            window.Config = configuration;
            window.Type = AddEditType.Add;

            window.Values.Clear();

            ILeafElement element = this as ILeafElement;

            if (element != null)
            {
                var param = element.Param;
                if (param != null)
                {
                    // NewSetValues gives preset values for a new row. Each is turned into a bean
                    // by id and, if it implements ICloneable, cloned so the dialog edits a copy.
                    // Keys for which ConstructBean returns null are skipped.
                    if (param.NewSetValues != null)
                    {
                        foreach (var key in param.NewSetValues.Keys)
                        {
                            var bean = configuration.ConstructBean(key, param.NewSetValues[key]);
                            var cloneBean = bean as ICloneable;

                            if (bean != null)
                            {
                                if (cloneBean == null)
                                {
                                    window.Values.Add(key, bean);
                                }
                                else
                                {
                                    window.Values.Add(key, cloneBean.Clone() as Bean);
                                }
                            }
                        }
                    }
                }
            }

            window.TableNode = this.TableNode;
            window.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
            // This call blocks until the dialog closes, and the row itself is written in
            // window_Closing.
            window.ShowDialog();
        }

        /// <summary>
        /// Only a close with DialogResult true is applied. The dialog's beans become a new
        /// ArrayItem that is added or that replaces the edited row. If the array refuses it, the
        /// close is cancelled, DialogResult is cleared and a message is shown, leaving the dialog
        /// open with the user's input.
        /// </summary>
        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var window = sender as AddEditWindow;
            if (window != null)
            {
                if (window.DialogResult != null && window.DialogResult.Value == true)
                {
                    ILeafElement element = this as ILeafElement;

                    if (element != null)
                    {
                        ObservableArray table = element.Bean as ObservableArray;

                        if (table != null)
                        {
                            ArrayItem item = new ArrayItem();
                            // UpdateDependentEnum reads entries 0 and 1 of this item as the enum
                            // value and label.
                            item.AddRange(window.Values.Values);

                            bool ok;

                            if (this.editedObject == null)
                            {
                                ok = table.AddItem(item);
                                // The enum follows the table only when the table took the row.
                                if (ok)
                                {
                                    this.UpdateDependentEnum(element.Param, item);
                                }
                            }
                            else
                            {
                                // The old row is rebuilt from the selected grid object and passed
                                // to EditItem as the row to replace.
                                ArrayItem oldItem = ArrayItem.fromDynamicObject(this.editedObject);
                                ok = table.EditItem(oldItem, item);

                                if (ok)
                                {
                                    this.UpdateDependentEnum(element.Param, item, oldItem);
                                }
                            }

                            if (!ok)
                            {
                                e.Cancel = true;
                                // The close was cancelled, so the true result is reset to null.
                                window.DialogResult = null;
                                MessageBox.Show(string.Format("Cannot {0} data. Unique Constraint failed.", this.editedObject == null ? "add" : "edit"));
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the enum named by param.EnumEqual in step with the table. Column 1 of a row is the
        /// enum label, and column 0, parsed with Utility.ParseLong, is its value. On add, a new
        /// element is appended unless its label already exists. On edit, the element labelled with
        /// the old row's column 1 receives the new label and value. For example, editing row (5,
        /// "A") to (7, "B") turns enum entry A=5 into B=7.
        /// </summary>
        private void UpdateDependentEnum(Param param, ArrayItem newItem, ArrayItem oldItem = null)
        {
            var dxuEnum = configuration.Search.DxuEnumFromId(param.EnumEqual);

            if (dxuEnum != null && newItem != null)
            {
                if (oldItem == null)
                {
                    var newEle = new DxuEnumElement(newItem[1].Value.ToString(), Utility.ParseLong(newItem[0].Value.ToString()));
                    // Labels that already exist are skipped, so two rows with the same column 1
                    // yield one enum entry.
                    if (newEle != null && dxuEnum.Get.Where(x => x.Label.Equals(newItem[1].Value.ToString())).FirstOrDefault() == null)
                    {
                        dxuEnum.Add(newEle);
                    }
                }
                else
                { 
                    var found = dxuEnum.Get.Where(x => x.Label.Equals(oldItem[1].Value.ToString())).FirstOrDefault();
                    if (found != null)
                    {
                        // newE is the same object as found, so it is changed in place before
                        // Replace is called.
                        var newE = found;
                        newE.Label = newItem[1].Value.ToString();
                        newE.Value = Utility.ParseLong(newItem[0].Value.ToString());

                        dxuEnum.Replace(found, newE);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the dialog for the selected row; CheckButtons enables Edit only when exactly one
        /// row is selected. The grid's ExpandoObject is turned back into beans, each cloned if
        /// possible and keyed by its RefId, so the table is not touched until OK is accepted.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.TableGrid.SelectedItems != null)
            {
                if (this.TableGrid.SelectedItems.Count > 0)
                {
                    // window_Closing uses this to mark the action as an edit and to find the row
                    // to replace.
                    editedObject = this.TableGrid.SelectedItem as ExpandoObject;
                    if (editedObject != null)
                    {
                        AddEditWindow window = new AddEditWindow();
                        window.Owner = Search.ParentWindow(this);
                        window.TableNode = this.TableNode;
                        window.Config = configuration;
                        window.Type = AddEditType.Edit;

                        var val = ArrayItem.fromDynamicObject(editedObject);

                        foreach (var v in val)
                        {
                            var cloneBean = v as ICloneable;

                            if (v != null)
                            {
                                if (cloneBean == null)
                                {
                                    window.Values.Add(v.RefId, v);
                                }
                                else
                                {
                                    window.Values.Add(v.RefId, cloneBean.Clone() as Bean);
                                }
                            }
                        }

                        window.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
                        window.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Removes all selected rows from the array in one call. It then removes from the EnumEqual
        /// enum each entry whose label equals a removed row's column 1 value.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.TableGrid.SelectedItems != null)
            {
                if (this.TableGrid.SelectedItems.Count > 0)
                {
                    ILeafElement element = this as ILeafElement;

                    if (element != null)
                    {
                        ObservableArray array = element.Bean as ObservableArray;

                        if (array != null)
                        {
                            List<ArrayItem> items = new List<ArrayItem>();
                            foreach (var item in this.TableGrid.SelectedItems)
                            {
                                ExpandoObject exObject = item as ExpandoObject;
                                if (exObject != null)
                                {
                                    var val = ArrayItem.fromDynamicObject(exObject);
                                    if (val != null)
                                    {
                                        items.Add(val);
                                    }
                                }
                            }

                            if (items.Count > 0)
                            {
                                array.RemoveItems(items);

                                if (element.Param.EnumEqual != null)
                                {
                                    var enumObject = configuration.Search.DxuEnumFromId(element.Param.EnumEqual);
                                    if (enumObject != null)
                                    {
                                        foreach (var value in items)
                                        {
                                            var id = value[1].Value;
                                            var found = enumObject.Get.Where(x => x.Label.Equals(id)).FirstOrDefault();

                                            if (found != null)
                                            {
                                                enumObject.Remove(found);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void TableGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            CheckButtons();
        }

        /// <summary>
        /// Edit needs exactly one selected row, and Delete needs at least one. For example, with
        /// two rows selected Edit is disabled and Delete is enabled.
        /// </summary>
        void CheckButtons()
        {
            if (this.TableGrid.SelectedItems != null)
            {
                if (this.TableGrid.SelectedItems.Count < 1)
                {
                    this.EditButton.IsEnabled = false;
                    this.DeleteButton.IsEnabled = false;
                }
                else if (this.TableGrid.SelectedItems.Count == 1)
                {
                    this.EditButton.IsEnabled = true;
                    this.DeleteButton.IsEnabled = true;
                }
                else
                {
                    this.EditButton.IsEnabled = false;
                    this.DeleteButton.IsEnabled = true;
                }
            }
        }
    }
}
