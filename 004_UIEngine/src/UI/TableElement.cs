/*
 * Shows an array parameter as a read-only grid whose columns come from the parameter's referenced
 * structure or single parameter, and whose rows are rebuilt from the shared array value each time
 * it changes. The constructor looks up or creates the ObservableArray in Config.Values, builds the
 * columns, then calls bindValue, which fills the rows once without recording undo and registers
 * this element as the value's listener. Reset, undo and revision checks are passed to the
 * container, and reset also trims an enum linked to the parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UI_Engine.CustomControls;
using UI_Engine.SchemaV1;
using System.Xml;
using System.Windows.Data;


namespace UI_Engine.UI
{
    class TableElement : DxuTable, ILeafElement, IValueChangeListener<ArrayElement>
    {
        private readonly Configuration _config;
        private readonly ArrayContainer _value;
        private readonly string _label;
        private readonly XmlNode _tableNode;

        #region Implementation Fields
        public DxuId DxuId { get; private set; }
        public JustLabel LabelElement { get; set; }
        public string Label {get { return _label; }}
        #endregion

        /**
         * The TableElement class has only one private constructor.
         * It is used only by the standard class constructor.
         */
        private TableElement(string reference, Configuration config) : base(config)
        {
            // Setting up initial implementing fields.
            DxuId = new DxuId(reference,true);
            _config = config;

            // These lines set inherited UI properties from eventual Parent.
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(AppConsts.GROUP_MARGIN);
            this.Padding = new Thickness(AppConsts.GROUP_PADDING);

            // When the element and its parent are loaded in memory.
            CheckRules = true;

            // Value can be either associated to an existing value or a new one is created and stored in the Config.
            if (Config.Values.ContainsKey(DxuId.Id))
            {
                // An existing entry for this id must be an ObservableArray, or the cast throws.
                _value = new ArrayContainer((ObservableArray)(Config.Values[DxuId.Id]));
            }
            else
            {
                Param param = Config.Search.ParamFromId(reference);
                // The new bean is stored in Config.Values so that later elements built for the
                // same id share this array rather than creating their own.
                _value = new ArrayContainer(new ObservableArray(param, null, null, param.UniqueRefs));
                Config.Values[DxuId.Id] = _value.Bean;
            }

            // Get text label from the Config.I18N class. 
            _label = Config.I18N.GetLabel(reference, this.Param.Label);

            // Columns are added only when the parameter references something: a common structure
            // gives one column per visible field, and a plain parameter gives a single column.
            if (this.Param != null && this.Param.Ref != null)
            {
                // If common reference
                if (Config.Commons.ContainsKey(this.Param.Ref))
                {
                    _label = Config.I18N.GetLabel(reference, this.Param.Label);
                    // When the common entry is not a DxuStruct, the 'as' cast gives null and
                    // PoplulateTableHeaders adds no columns.
                    PoplulateTableHeaders((Config.Commons[this.Param.Ref] as DxuStruct));
                }
                else if(Config.Params.ContainsKey(this.Param.Ref))
                {
                    PoplulateTableHeader(Config.Params[this.Param.Ref]);
                }
            }
            // Button interaction.
            bindValue();
        }
       

        /*
         * Standard class constructor. Called directly via UI_Schema class.
         * 
         */
        internal TableElement(XmlNode node, Configuration config) : this(node.Attributes["ref"].Value,config)
        {
            // The node is set only after the private constructor has run, so TableNode returns
            // null during that constructor and bindValue.
            _tableNode = node;
            // This replaces the label set in the private constructor, falling back to "Default
            // Label" when no translation exists for the id.
            _label = Config.I18N.GetLabel(DxuId.Id, "Default Label");
            this.Header.Text = Label;
            Loaded += TableElement_Loaded;
        }


        #region Events
        private void TableElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }
            OnNoteChanged();
        }

        /// <summary>
        /// Parameters flagged HideColumn get no column; the check also ignores a null parameter.
        /// </summary>
        private void PoplulateTableHeader(Param param)
        {
            if (param != null && !param.HideColumn)
            {
                // Each column binds to the property named by the parameter id on the row objects
                // made by ToDynamicObject, and star width 1 makes all columns share the width
                // equally.
                DataGridTextColumn col = new DataGridTextColumn
                    {                                          
                        Header = param.Label,                       
                        IsReadOnly = true,
                        Width = new DataGridLength(1,DataGridLengthUnitType.Star),
                        Binding = new Binding(param.Id)
                    };               
                TableGrid.Columns.Add(col);              
            }
            
        }

        private void PoplulateTableHeaders(DxuStruct structure)
        {
            if (structure != null)
            {
                foreach (Param param in structure.Get)
                {
                    if (!param.HideColumn)
                    {
                        DataGridTextColumn col = new DataGridTextColumn
                        {
                            Header = param.Label,
                            IsReadOnly = true,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Star),                            
                            Binding = new Binding(param.Id)
                        };
                        TableGrid.Columns.Add(col);
                    }
                }
               
            }
        }
        #endregion
        #region ValueChanged handling
        /*
         * Link  UI events to actions.
        */
        private void bindValue()
        {
            if (_value != null)
            {
                // isUndoAction is true so that filling the rows at construction pushes no undo
                // entry.
                OnValueChanged(_value.Value, true);

                _value.RegisterListener(this);
            }

            // Colour, font and dependency checks run here even when there is no value to bind.
            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);

            if (CheckRules)
            {
                Config.Dependency.CheckDependencies(this);
            }


        }
        #endregion

        #region OnValueChanged handling
        //Called when an event is dispatched to this component.  
        /**
         * Rebuilds the table rows from the new value.
         */      
        public void OnValueChanged(ArrayElement newValue, bool isUndoAction)
        {
            // A null value leaves the current rows in place; only colour and font are refreshed.
            if (newValue != null)
            {
                // If not UndoAction is set:
                if (!isUndoAction)
                {
                    try
                    {
                        // The items are copied into a new ArrayElement so that the undo entry
                        // holds its own list and is not affected when newValue's list changes
                        // later.
                        ArrayElement changeToSaveElement = new ArrayElement();
                        changeToSaveElement.AddRange(newValue);
                        Config.ChangesHistory.AddToUndoStack(new Changeset(this, changeToSaveElement), true);
                    }
                    catch (Exception ex)
                    {
                        // A failure to record undo is only written to the console, and the rows
                        // are still rebuilt.
                        Console.WriteLine(ex.Message);
                    }
                }
                // Rows are cleared and rebuilt fully from newValue, one dynamic object per
                // ArrayItem. Unlike the other leaf elements, this handler runs no dependency
                // check.
                TableGrid.Items.Clear();               
                foreach (ArrayItem item in newValue)
			    {
                    TableGrid.Items.Add(item.ToDynamicObject(Config));
			    }
            }


            UIHelper.CheckColor(this);
            UIHelper.CheckFont(this);
        }

        public void OnValueChanged(ArrayElement newValue)
        {
            OnValueChanged(newValue, false);
        }
        #endregion

        /// <summary>
        /// Returns the schema node given to the public constructor, for use by DxuTable.
        /// </summary>
        internal override XmlNode TableNode { get { return _tableNode; } }

        #region Implementations from BranchElement;
        public Param Param { get { return Bean != null ? Bean.Param : null; } }
        #endregion

        #region implementation of LeafElement
        public BeanContainer BeanContainer { get { return _value; } }
        public bool CheckRules { get; set; }
        public Bean Bean
        {
            get { return BeanContainer != null ? BeanContainer.Bean : null; }
        }

        public bool IsRevised
        {
            get { return BeanContainer.IsRevised; }
        }

        public void ResetValue()
        {                    
            BeanContainer.ResetValue();
            
            // To make this element consistent, we need to remove all additionnal Enum added in the Config.
            if (this.Param.EnumEqual != null)
            {
                // The element array is read once before the loop, so removals do not shift the
                // indexes being visited.
                DxuEnum dxuEnum = (Config.Search.DxuEnumFromId(Param.EnumEqual));
                DxuEnumElement[] colection = dxuEnum.Get;
                // Starting at 1 keeps only the first element; with four elements, indexes 1, 2 and
                // 3 are removed and index 0 stays.
                for (int i = 1; i < colection.Length; i++)
                {
                    dxuEnum.Remove(colection[i]);
                }
            }

        }

        public void UndoChanges()
        {
            BeanContainer.UndoChanges();
        }

        public string Note
        {
            get
            {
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

        public Configuration Config
        {
            get { return _config; }
        }

        public void ClearValueAction()
        {
            // Clearing assigns an empty ArrayElement through the container, rather than null,
            // which OnValueChanged would ignore.
            _value.Value = new ArrayElement();
        }
        #endregion
    }
}
