// Stand-in for the tool's data model assembly (not part of this repository): the base item whose
// property setter reports every change, with old and new value, through one static event.
using System;

[assembly: CLSCompliant(true)]

namespace Agilent.CommandExpert.DataModel
{
    public class PropertyChangedValuesEventArgs : EventArgs
    {
        public PropertyChangedValuesEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Marks a property as metadata, whose changes are not user edits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MetadataAttribute : Attribute
    {
    }

    public class DataModelItem
    {
        public static event EventHandler<PropertyChangedValuesEventArgs> PropertyChangedValuesGlobal;

        /// <summary>
        /// Stores value in field and, when it differs, raises PropertyChangedValuesGlobal with this item as sender.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;
            T old = field;
            field = value;
            EventHandler<PropertyChangedValuesEventArgs> handler = PropertyChangedValuesGlobal;
            if (handler != null)
                handler(this, new PropertyChangedValuesEventArgs(propertyName, old, value));
        }
    }
}
