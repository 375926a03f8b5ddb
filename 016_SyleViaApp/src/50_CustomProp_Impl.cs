/*
 * Builds a tree of typed user properties in which each node links to its first child, next sibling
 * and parent. The string, file name, folder name, double, integer and boolean subclasses store a
 * value and pass every assignment to an optional ValueSetter callback. The enumerated variant
 * keeps caption/value pairs and a selected index. Its editable form also parses text into a
 * separate value property of a matching type.
 */
using System;
using System.Collections.Generic;
using STCustomPropTypes;
using GeneralUtils.STDefLib; //STLang
using SyleVia.SDK;

namespace SyleVia.App
{
    //Класс определяет базовый тип пользовательского свойства
    class STCustomProp : IST_CustomProp, IST_CustomPropCaption, IInputBoxProperty
    {
        public STCustomProp()
        {
        }

        /// <summary>
        /// Appends childProp at the end of this node's sibling chain, so children keep insertion
        /// order. A null child is ignored. Finding the end takes time linear in the number of
        /// existing children.
        /// </summary>
        public void AddChild(STCustomProp childProp)
        {
            if (childProp == null)
                return;

            childProp.Parent = this;
            // Clearing Sibling makes the appended node the end of the chain; otherwise any
            // siblings it already had would be pulled into this node's children.
            childProp.Sibling = null;
            if (Child == null)
            {
                Child = childProp;
            }
            else
            {
                STCustomProp propIt = Child;
                while (propIt.Sibling != null)
                    propIt = propIt.Sibling;
                propIt.Sibling = childProp;
            }
        }

        public STCustomProp Child { get; set; }
        public STCustomProp Sibling { get; set; }
        public STCustomProp Parent { get; set; }

        private TCustomPropType fPropType;
        public TCustomPropType PropType { get => fPropType; set => fPropType = value; }

        private string fCaption;
        public string Caption { get => fCaption; set => fCaption = value; }
    }
	
	//Класс определяет строковое пользовательское свойство
    class STStringCustomProp : STCustomProp, IST_CustomStringProp, IST_CustomProp
    {
        public InputBoxValueSetter<string>? ValueSetter { get; set; }

        private string? fValue;
        public string? Value
        {
            get => fValue;
            set
            {
                fValue = value;
                // The callback runs on every assignment, including one that repeats the current
                // value.
                ValueSetter?.Invoke(value);
            }
        }

        /// <summary>
        /// Forwards to Value, so assignments through either name reach ValueSetter.
        /// </summary>
        public string? StrValue { get => Value; set => Value = value; }

        public STStringCustomProp()
        {
        }
    }

    class STFileNameCustomProp: STStringCustomProp, IST_CustomPropFilePath
    {
        public STFileNameCustomProp()
        {
            FilesFilter = "";
        }

        public bool PropIsFilePath { get { return true; } }
        public string? FilesFilter { get; set; }
        public string GetFilesFilter()
        {
            // A non-empty filter whose first '|' is missing or at index 0 is doubled around a
            // pipe: "*.txt" becomes "*.txt|*.txt", while "a|b" is left as is. The rewrite is
            // stored back, so later calls find the pipe at index 5 and return it unchanged.
            if (!string.IsNullOrEmpty(FilesFilter) & (FilesFilter?.IndexOf("|", 0) <= 0))
                FilesFilter = FilesFilter + '|' + FilesFilter;

            // A null filter is returned as an empty string.
            return FilesFilter ?? "";
        }
    }

    class STFolderNameCustomProp : STStringCustomProp, IST_CustomPropFolderPath
    {
        public bool PropIsFolderPath { get { return true; } }
    }

    //Класс определяет вещественное пользовательское свойство
    class STDoubleCustomProp : STCustomProp, IST_CustomDoubleProp, IST_CustomProp
    {
        public InputBoxValueSetter<double>? ValueSetter { get; set; }

        private double fValue;
        public double Value
        {
            get => fValue;
            set
            {
                fValue = value;
                ValueSetter?.Invoke(value);
            }
        }

        public double FltValue { get => Value; set => Value = value; }

        public STDoubleCustomProp()
        {
        }
    }

    //Класс определяет целочисленное пользовательское свойство
    class STIntegerCustomProp : STCustomProp, IST_CustomIntegerProp, IST_CustomProp
    {
        public InputBoxValueSetter<int>? ValueSetter { get; set; }
		
        private int fValue;
        public int Value {
            get => fValue;
            set
            {
                fValue = value;
                ValueSetter?.Invoke(value);
			}
        }

        public int IntValue { get => Value; set => Value = value; }

        public STIntegerCustomProp()
        {
        }
    }

    //Класс определяет логическое пользовательское свойство
    class STBooleanCustomProp : STCustomProp, IST_CustomBooleanProp, IST_CustomProp
    {
        public InputBoxValueSetter<bool>? ValueSetter { get; set; }
		
        private bool fValue;
        public bool Value { 
            get => fValue; 
            set {
                fValue = value;
                ValueSetter?.Invoke(value);
			}
        }

        public bool BolValue { get => Value; set => Value = value; }

        public STBooleanCustomProp()
        {
        }
    }

    //Класс определяет перечислимое пользовательское свойство
    class STEnumCustomProp<T> : STCustomProp, IST_CustomEnumerated, IST_CustomEnumeratedProp, IST_CustomProp, IInputBoxEnumValuesList<T>
    {
        public InputBoxValueSetter<T>? ValueSetter { get; set; }
        protected List<(string, T)> fItems = new List<(string, T)>();

        public T? Value 
        { 
            get 
            {
                // Any index outside the list, including the initial -1, yields default(T).
                if ((fSelectedItem >= 0) && (fSelectedItem < fItems.Count))
                    return fItems[SelectedItem].Item2;
                return default;
            }
            set 
            {
                // A value not yet in the list is appended with its ToString() text as the caption,
                // then selected.
                int i = IndexOfValue(value);
                if (i < 0)
                {
                    AddItem(value.ToString(), value);
                    i = fItems.Count - 1;
                }
                // The SelectedItem setter already invokes ValueSetter with the new value, so
                // assigning Value invokes it twice.
                SelectedItem = i;
                ValueSetter?.Invoke(value);
			} 
        }

        /// <summary>
        /// Linear search with Equals. With duplicate values the earliest index wins, and -1 means
        /// the value is not found.
        /// </summary>
        public int IndexOfValue(T? value)
        {
            for (int i = 0; i < fItems.Count; i++)
            {
                T item = fItems[i].Item2;
                if (item.Equals(value))
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Same as AddItem with the arguments in the opposite order.
        /// </summary>
        public void AddValue(T value, string caption)
        {
            AddItem(caption, value);
        }

        public void AddItem(string caption, T value)
        {
            fItems.Add((caption, value));
        }

        public IST_CustomEnumerated Enum { get { return this; } }
        /// <summary>
        /// There is no bounds check here, so an invalid i raises the List indexer's out-of-range
        /// exception.
        /// </summary>
        public string GetItemCaption(int i)
        {
            return fItems[i].Item1;
        }

        public string GetItemIcon(int i)
        {
            return "";
        }

        /// <summary>
        /// -1 means that nothing is selected.
        /// </summary>
        private int fSelectedItem = -1;
        public int SelectedItem { 
            get => fSelectedItem; 
            set 
            { 
                fSelectedItem = value; 
                // The callback receives Value read back through the list, so an out-of-range index
                // passes default(T).
                ValueSetter?.Invoke(Value);
			} 
        }

        /// <summary>
        /// With no selection (-1), this getter throws through GetItemCaption.
        /// </summary>
        public string SelectedItemCaption { get { return GetItemCaption(SelectedItem); } }

        public string SelectedItemIcon { get { return ""; } }

        public int ItemCount
        {
            get { return fItems.Count; }
        }
    }

    class STEditableEnumCustomProp<T> : STEnumCustomProp<T>, IST_CustomOpenEnumeratedProp, IST_CustomProp, IST_CustomEnumeratedWithStringValue, IST_CustomEnumerated
    {
        private STCustomProp fValueProp;
        public STEditableEnumCustomProp(STCustomProp valueProp)
        {
            fValueProp = valueProp;
        }

        public IST_CustomProp ValueProp { get { return fValueProp; } }

        public string GetItemValueAsString(int i)
        {
            // A null item value gives an empty string instead of throwing.
            return (fItems[i]).Item2?.ToString() ?? "";
        }

        /// <summary>
        /// Dispatches on the concrete type of the value property. File and folder name properties
        /// derive from the string property, so they take the first branch. Text that fails to parse
        /// leaves the target unchanged: "12" sets an integer property to 12, while "1.5" does
        /// nothing to it. Any other property type ignores the call.
        /// </summary>
        public void SetItemValueAsString(String Value)
        {
            if (fValueProp is STStringCustomProp stringProp)
                stringProp.Value = Value;
            else if (fValueProp is STDoubleCustomProp doubleProp)
            {
                if (STDef.STTryStrToFloat(Value, out double val))
                    doubleProp.Value = val;
            }
            else if (fValueProp is STIntegerCustomProp intProp)
            {
                if (int.TryParse(Value, out int val))
                    intProp.Value = val;
            }
            else if (fValueProp is STBooleanCustomProp boolProp)
            {
                if (bool.TryParse(Value, out bool val))
                    boolProp.Value = val;
            }
        }
    }
}
