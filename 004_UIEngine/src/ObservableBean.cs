/*
 * Generic bean that holds a current value of type T beside the original value it was loaded with
 * and a factory default, and tells registered observers when the current value changes. Edits go
 * through the Value setter or SetValue, undo and redo replays go through SetValueForUndo, and
 * ResetValue and UndoChanges move back to the factory or original value. Cloneable values are
 * copied when stored or handed out, so later edits leave the original and factory copies alone.
 * ToXmlNode writes the current value as a ref/value element, with special encodings for passwords,
 * booleans, enums and unions.
 */
using System;
using System.Linq;
using System.Xml;
using UI_Engine.SchemaV2;

namespace UI_Engine
{
    /// <summary>
    /// An observable bean can store different types of
    /// value and notify registered observers on change.
    ///
    /// Use Param as TStore type, if unsure to use other
    /// types.
    /// </summary>
    class ObservableBean<T> : Bean, ICloneable
    {
        protected T _value;
        /// <summary>
        /// IsRevised, UndoChanges and SetValueForUndo compare against this, and it is never
        /// replaced after construction.
        /// </summary>
        protected readonly T _originalValue;
        protected readonly T _factoryValue;
        /// <summary>
        /// Once set, stays true until UndoChanges, SetValueForUndo or ChangesSaved clears it, even
        /// if the value is edited back by hand.
        /// </summary>
        private bool _isRevised;

        // Constructors:
        internal ObservableBean(Param param, T originalValue, T factoryValue) : base(param)
        {
            // A missing original value falls back to the factory default.
            if (originalValue == null)
                originalValue = factoryValue;

            // Cloneable values get separate copies for current and original, so editing one never
            // changes the other; other values are shared as they are.
            var cloneable = originalValue as ICloneable;
            if (cloneable == null)
                _value = _originalValue = originalValue;
            else
            {
                _value = (T)cloneable.Clone();
                _originalValue = (T)cloneable.Clone();
            }

            // Pwd2Param factory values are Base64-decoded and passed through Utils.EncryptDecrypt
            // before conversion to T; ToXmlNode applies the reverse for V1 Pwd2 nodes.
            if (param.Type == ParamType.Pwd2Param)
                _factoryValue = (T)Convert.ChangeType(Utils.EncryptDecrypt(Utils.base64Decode(factoryValue.ToString())), typeof(T));
            else
                _factoryValue = factoryValue;

            // Enclosed boolean to Observer Helper and populate _observableBool
            Param.EnclosedBean = this as ObservableBoolean;
            // Only set when this bean is an ObservableBoolean; other beans leave EnclosedBean null
            // and are not registered with Search.
            if (Param.EnclosedBean != null)
                Search.AddReferencedObservableBoolean(Param.EnclosedBean);
        }

        // Internal Properties:
        internal new T Value
        {
            get { return _value; }
            set
            {
                // Observers are notified only when the stored value actually changed.
                if (SetValue(value))
                    NotifyObservers();
            }
        }


        // private methods:
        private bool SetValue(T newValue)
        {
            // The static object.Equals accepts nulls and calls the value's own Equals, so an
            // ObservableArrayElement is compared item by item. A null current value is always
            // replaced and counts as a change.
            if (_value == null || !Equals(_value, newValue))
            {
                _value = newValue;
                if (!_isRevised) _isRevised = true;
                return true;
            }
            return false;
        }

        // Internal Properties:
        internal T FactoryValue { get { return _factoryValue; } }

        internal T OriginalValue { get { return _originalValue; } }

        // Bean implementation:
        public override void UndoChanges()
        {
            if (!Equals(Value, OriginalValue))
            {
                var cloneable = OriginalValue as ICloneable;
                if (cloneable == null)
                    Value = OriginalValue;
                else
                    Value = (T)cloneable.Clone();
            }

            // The setter above has just set the revised flag, so this clears it and notifies
            // observers a second time, now with isUndoAction true.
            if (IsRevised && Equals(Value, OriginalValue))
            {
                _isRevised = false;
                NotifyObservers(true);
            }
        }

        /// <summary>
        /// The flag wins when it is set; otherwise the current value is compared with the original.
        /// </summary>
        public override bool IsRevised { get { return !_isRevised ? !Equals(Value, OriginalValue) : true; } }
        public override void ResetValue()
        {
            if (!Equals(Value, FactoryValue))
            {
                var cloneable = FactoryValue as ICloneable;
                if (cloneable == null)
                {
                    Value = FactoryValue;
                    // The setter has already notified observers if the value changed, so this call
                    // notifies them once more.
                    NotifyObservers();
                }
                else
                {
                    Value = (T)cloneable.Clone();
                    NotifyObservers();
                }
            }
        }

        // Bean methods:
        protected override void NotifyObservers()
        {
            NotifyObservers(false);
        }

        protected override void NotifyObservers(bool isUndoAction)
        {
            // Observers returns a fresh array copy, so observers may register or unregister during
            // the loop without disturbing it.
            if (Observers != null && Observers.Length > 0)
            {
                foreach (IValueChangeObserver observer in Observers)
                    observer.OnValueChanged(isUndoAction);
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        // XML serialization:
        internal override System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc, string nodeName, Configuration config)
        {
            XmlAttribute refAttr = doc.CreateAttribute("ref"), valueAttr = doc.CreateAttribute("value");
            XmlNode xml = doc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);

            refAttr.Value = RefId;
            valueAttr.Value = Value == null ? string.Empty : Value.ToString();

            // V1 Pwd2 values are XOR-encoded with Utils.EncryptDecrypt and then Base64-encoded.
            if (config.schema.version == schema.V1 && nodeName.Equals(DxuSchema.Pwd2)) // Mother Of Hack!!!
                valueAttr.Value = Utils.base64Encode(Utils.EncryptDecrypt(Value.ToString()));

            // Only a revised value is hashed and written as lowercase hex SHA-512; an unchanged
            // value is written as it stands.
            if (nodeName.Equals(DxuSchema.SHA512PasswordValue) && IsRevised)
                valueAttr.Value = Utils.SHA512PasswordEncryption(Value.ToString());
            
            if (config.schema.version == schema.V2)
            {
                if (Value is EnumValue)
                {
                    // Enum values are written as their numeric value rather than their text.
                    valueAttr.Value = (Value as EnumValue).value.ToString();
                }
                else if (nodeName == DxuSchema.Bool)
                {
                    // Example: "True" or "true" becomes "1" and "False" or "false" becomes "0";
                    // any other text keeps its ToString form.
                    if (string.Equals("False", Value.ToString()) || string.Equals("false", Value.ToString()))
                        valueAttr.Value = "0";

                    else if(string.Equals("True", Value.ToString()) || string.Equals("true", Value.ToString()))
                        valueAttr.Value = "1";
                }
                else if (nodeName == DxuSchema.Union)
                {
                    var union_value = Value as UnionObject;
                    if (union_value != null)
                    {
                        // A union that holds an enum becomes an element with ref and variant
                        // attributes, plus a child enum element whose ref is the variant name and
                        // whose value is the enum number.
                        if (union_value.Value is EnumValue)
                        {
                            XmlAttribute enumVariantAttr = doc.CreateAttribute("variant"),
                                                refRefAttr = doc.CreateAttribute("ref");
                            XmlNode enumInterNode = doc.CreateNode(XmlNodeType.Element, DxuSchema.Enums, string.Empty);

                            enumVariantAttr.Value = union_value.Variant;
                            refRefAttr.Value = union_value.Variant;
                            valueAttr.Value = (union_value.Value as EnumValue).value.ToString();

                            xml.Attributes.Append(refAttr);
                            xml.Attributes.Append(enumVariantAttr);

                            enumInterNode.Attributes.Append(refRefAttr);
                            enumInterNode.Attributes.Append(valueAttr);

                            xml.AppendChild(enumInterNode);
                            
                            return xml; //handling union variant attribute
                        }

                        // A union that holds an array item is written as an array element in place
                        // of nodeName, referencing the parameter id of the variant whose
                        // possibleVariants entry matches.
                        if (union_value.Value is ArrayItem)
                        {
                            XmlNode arrayInternalNode = doc.CreateNode(XmlNodeType.Element, DxuSchema.Array, string.Empty);
                            XmlAttribute arrayRefAttribute = doc.CreateAttribute("ref");

                            var param = Param as UI_Engine.SchemaV2.Param;
                            if (param == null) return null;

                            foreach (string variantRef in param.VariantRefs)
                            {
                                if (string.Equals(param.possibleVariants[variantRef], union_value.Variant))
                                    arrayRefAttribute.Value = config.Search.ParamIdFromRefId(variantRef);
                            }

                            // Returns null when no variant matched, just as it does for a param
                            // that is not from SchemaV2.
                            if (string.IsNullOrWhiteSpace(arrayRefAttribute.Value))
                                return null;

                            arrayInternalNode.Attributes.Append(arrayRefAttribute);
                            arrayInternalNode.AppendChild((union_value.Value as ArrayItem).ToXmlNode(doc, config));
                            return arrayInternalNode;
                        }
                    }
                }
            }
            xml.Attributes.Append(refAttr);
            xml.Attributes.Append(valueAttr);

            return xml;
        }

        protected override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            // Values of another type throw InvalidXmlException; a matching value goes through the
            // notifying Value setter.
            if (value is T)
            {
                Value = (T)value;

                // Dependent Enum Handling
                if (this.Param.EnumEqual != null)
                    HandleDependentEnum(value);
            }
            else
            {
                throw new InvalidXmlException(string.Format("Expected type: {0}. Got: {1}", GetType().GetGenericTypeDefinition().Name, value.GetType().Name));
            }

        }

        private void HandleDependentEnum(object value)
        {
            if (this.Param.EnumEqual != null)
            {
                // The enum named by EnumEqual is rebuilt: every entry after the first is removed,
                // then one entry is added per array item.
                var enumValue = Search.getSearchInstance().DxuEnumFromId(Param.EnumEqual);
                if (enumValue != null)
                {
                    var allValues = enumValue.Get;
                    for (int i = 1; i < allValues.Length; i++)
                    {
                        enumValue.Remove(allValues[i]);
                    }

                    // ObservableArrayElement derives from List<ArrayItem>, so array beans pass
                    // this test, while other values leave only the first entry.
                    if (value is System.Collections.Generic.List<ArrayItem>)
                    {
                        foreach (ArrayItem item in value as System.Collections.Generic.List<ArrayItem>)
                        {
                            // Each item's second member gives the label and its first member the
                            // number, parsed with Utility.ParseLong, so non-numeric text becomes
                            // 0. Example: an item ("5", "Fast") adds Fast with value 5.
                            DxuEnumElement newValue = new DxuEnumElement(item[1].Value.ToString(),
                                    Utility.ParseLong(item[0].Value.ToString()));
                            if (newValue != null)
                            {
                                enumValue.Add(newValue);
                            }
                        }
                    }
                }
            }
        }

        internal override void SetValueForUndo(object value)
        {
            if (value is T)
            {
                var newValue = (T)value;

                // Avoids unncessary updates and value change notifications
                // If this observable already has same value
                if (SetValue(newValue))
                {
                    // Dependent Enum Handling
                    if (this.Param.EnumEqual != null)
                        HandleDependentEnum(value);

                    // The flag is recomputed rather than set, so undoing back to the original
                    // value makes the bean unrevised again; observers then receive isUndoAction
                    // true.
                    _isRevised = !Equals(Value, OriginalValue);
                    NotifyObservers(true);
                }
            }
            else
            {
                value.GetType();
            }
        }

        protected override object GetOriginalValue()
        {
            // Callers of the object-typed OriginalValue and FactoryValue get clones, so changing
            // what they receive leaves the stored copies intact.
            var cloneable = OriginalValue as ICloneable;
            if (cloneable == null) return OriginalValue;
            return cloneable.Clone();
        }

        protected override object GetFactoryValue()
        {
            var cloneable = FactoryValue as ICloneable;
            if (cloneable == null) return FactoryValue;
            return cloneable.Clone();
        }

        public void ChangesSaved()
        {
            // IsRevised still compares against the construction-time original, so it stays true
            // while the value differs from it.
            _isRevised = false;
        }

        // ICloneable implementation:
        public object Clone()
        {
            var cloneable = Value as ICloneable;

            // The clone starts from the same original and factory values, then copies the current
            // value, cloned when it is cloneable.
            var clone = new ObservableBean<T>(Param, OriginalValue, FactoryValue);
            // A T argument picks the private SetValue(T), while the object returned by Clone picks
            // the SetValue(object) override.
            if (cloneable == null) clone.SetValue(Value);
            else clone.SetValue(cloneable.Clone());
            return clone;
        }
    }
}
