using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agilent.CommandExpert.DataModel;

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    /// Defines a class that monitors changes to CommandExpert's data model (via binding with INotifyPropertyChanged)
    /// and provides undo/redo functionality of changes.
    /// </summary>
    public class ServiceUndo
    {
        #region --- Public members ---
        /// <summary>
        /// Creates an instance of the UndoStack.
        /// </summary>
        public ServiceUndo()
        {
        }

        /// <summary>
        /// Event raised when the Redo operation completes successfully.
        /// </summary>
        public event EventHandler<UndoEventArgs> RedoComplete;

        /// <summary>
        /// Static event raised when the Redo operation completes successfully.
        /// This event is registered with all instances of ServiceUndo.
        /// </summary>
        public static event EventHandler<UndoEventArgs> RedoCompleteGlobal;

        /// <summary>
        /// Event raised when the Undo operation completes succesfully.
        /// </summary>
        public event EventHandler<UndoEventArgs> UndoComplete;

        /// <summary>
        /// Static event raised when the undo operation completes successfully.
        /// This event is registered with all instances of ServiceUndo.
        /// </summary>
        public static event EventHandler<UndoEventArgs> UndoCompleteGlobal;

        /// <summary>
        /// Static/global ServiceUndo.
        /// </summary>
        public static ServiceUndo ActiveUndoStack
        {
            get { return _activeUndoStack; }
            set { _activeUndoStack = value; }
        }

        /// <summary>
        /// Enables or disabled ServiceUndo functionality
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Static method that invokes the StartUndoGroup() method on the ActiveUndoStack.
        /// </summary>
        public static void StartUndoGroupOnActive()
        {
            if (ActiveUndoStack == null)
            {
                return;
            }
            ActiveUndoStack.StartUndoGroup();
        }

        /// <summary>
        /// Static method that invokes the EndUndoGroup() method on the ActiveUndoStack.
        /// </summary>
        public static void EndUndoGroupOnActive()
        {
            if (ActiveUndoStack == null)
            {
                return;
            }
            ActiveUndoStack.EndUndoGroup();
        }

        /// <summary>
        /// Gets the number of changes that can be redone.
        /// </summary>
        public int RedoCount
        {
            get { return m_stackRedo.Count; }
        }

        /// <summary>
        /// Gets the number of changes that can be undone.
        /// </summary>
        public int UndoCount
        {
            get { return m_stackUndo.Count; }
        }

        /// <summary>
        /// Clears the undo stack.
        /// </summary>
        public void ClearUndoStack()
        {
            m_stackUndo.Clear();
            m_stackRedo.Clear();
        }

        /// <summary>
        /// Redoes a change by setting the new property value from the momento.
        /// </summary>
        public void Redo()
        {
            if (m_stackRedo.Count == 0)
            {
                return;
            }

            // Popped entries are stored oldest-change-last, so replaying them in this order
            // restores the newest state last.
            Momento[] momento = m_stackRedo.Pop();

            try
            {
                // The setters raise PropertyChangedValuesGlobal again; the static flag makes
                // EventHandlerPropertyChanged drop those echoes so a redo is not recorded as a new
                // undoable change.
                _ignoreEvents = true;
                // Reset the data model
                foreach (Momento m in momento)
                {
                    m.m_info.SetValue(m.m_data, m.m_valueNew, null);
                }
            }
            finally
            {
                _ignoreEvents = false;
            }

            // Put the momento back on the undo stack
            List<Momento> reversedMomento = new List<Momento>(momento);
            // Setters ran newest-first for undo; reversing puts the most recent change first so
            // the next Undo walks back in the right order.
            reversedMomento.Reverse(); // This momento needs to be reversed so it can be an Undo
            m_stackUndo.Push(reversedMomento.ToArray());
            UndoEventArgs args = new UndoEventArgs(momento);
            // RaiseEvent is an extension call, so a null (unsubscribed) event is handled there
            // rather than here.
            RedoComplete.RaiseEvent(this, args);
            RedoCompleteGlobal.RaiseEvent(this, args);
        }

        /// <summary>
        /// Undoes a change by setting the old property value from the momento.
        /// </summary>
        public void Undo()
        {
            if (m_stackUndo.Count == 0)
            {
                return;
            }

            // The count check above guarantees Pop returns an entry rather than the default null.
            Momento[] momento = m_stackUndo.Pop();
            try
            {
                // Suppresses recording of the property changes this loop causes; reset in finally
                // so an exception from a setter does not leave recording switched off for every
                // instance.
                _ignoreEvents = true;
                // Reset the data model
                foreach (Momento m in momento)
                {
                    // Group entries are stored newest-first, so old values are restored from the
                    // latest change back to the earliest, leaving the earliest old value in place
                    // when a property changed twice.
                    m.m_info.SetValue(m.m_data, m.m_valueOld, null);
                }
            }
            finally
            {
                _ignoreEvents = false;
            }

            // Put the momento onto the redo stack
            List<Momento> reversedMomento = new List<Momento>(momento);
            // Reversed so Redo applies the group oldest-first and the final new value wins.
            reversedMomento.Reverse();// This momento needs to be reversed so it can be a Redo
            m_stackRedo.Push(reversedMomento.ToArray());
            UndoEventArgs args = new UndoEventArgs(momento);
            UndoComplete.RaiseEvent(this, args);
            UndoCompleteGlobal.RaiseEvent(this, args);
        }

        /// <summary>
        /// Instructs ServiceUndo to undo changes as group until EndUndoGroup is called.
        /// </summary>
        public void StartUndoGroup()
        {
            // Calling StartUndoGroup again discards any changes collected since the previous start
            // without pushing them.
            m_undoGroup.Clear();
            // Starting a new undo group does not clear the redo stack.
            _createUndoGroup = true;
        }

        /// <summary>
        /// Instructs ServiceUndo to stop grouping undo events.
        /// </summary>
        public void EndUndoGroup()
        {
            _createUndoGroup = false;
            if (m_undoGroup.Count == 0)
            {
                // An empty group is skipped so Undo never pops an entry that changes nothing.
                return;  // Don't push a null event onto the undo stack
            }
            // Pushing past capacity drops the oldest entry; with 20 entries, the 21st push removes
            // the first.
            m_stackUndo.Push(m_undoGroup.ToArray());
            m_undoGroup.Clear();
        }    
        #endregion

        #region --- Protected members ---
        /// <summary>
        /// Handles the PropertyChangedEvent event. If the SetProperty call came from the UndoStack,
        /// then the data is not revisited.
        /// </summary>
        protected static void EventHandlerPropertyChanged(object sender, PropertyChangedValuesEventArgs e)
        {
            // The undo/redo operation generated this message, so we ignore it
            if (_ignoreEvents)
            {
                return;
            }

            // There is no active undo stack
            if (ActiveUndoStack == null)
            {
                return;
            }

            // Undo is disabled
            if (!ActiveUndoStack.Enabled)
            {
                return;
            }

            // Get the type info
            Type type = sender.GetType();

            // Get the property info
            PropertyInfo info = type.GetProperty(e.PropertyName);
            // GetProperty returns null for a name with no public property, and throws
            // AmbiguousMatchException if several overloads or hides share the name.
            if (info == null)
            {
                return;
            }

            // Don't record undos on read-only properties
            if (!info.CanWrite)
            {
                return;
            }

            // Don't record undos on properties decorated with the MetaDataAttribute
            object[] metaDataAttributes = info.GetCustomAttributes(typeof(MetadataAttribute), true);
            if ((metaDataAttributes != null) && (metaDataAttributes.Length > 0))
            {
                return;
            }

            // Create a momento and push it onto the undostack
            Momento m = new Momento();
            m.m_data = sender;
            m.m_valueOld = e.OldValue;
            m.m_valueNew = e.NewValue;
            m.m_info = info;
            ActiveUndoStack.AddUndoMomento(m);
        }

        /// <summary>
        /// Adds a Momento to the undo stack.
        /// </summary>
        protected void AddUndoMomento(Momento m)
        {
            // A new change makes the undone changes stale, so they can no longer be redone.
            m_stackRedo.Clear();
            // While a group is open, changes collect in m_undoGroup and reach the undo stack only
            // at EndUndoGroup.
            if (_createUndoGroup)
            {
                // So the momento stack gets undone in the correct order, we need to put 
                // the current momento at the top of the '_undoGroup' list.
                m_undoGroup.Insert(0, m);
            }
            else
            {
                // A change outside a group is stored as a one-element group so Undo and Redo treat
                // both cases alike.
                List<Momento> list = new List<Momento>();
                list.Add(m);
                m_stackUndo.Push(list.ToArray());
            }
        }
        #endregion

        #region --- Private members ---
        /// <summary>
        /// Each stack keeps at most 20 entries; the oldest entries are dropped silently.
        /// </summary>
        private StackWithCapacity<Momento[]> m_stackRedo = new StackWithCapacity<Momento[]>(20);
        private StackWithCapacity<Momento[]> m_stackUndo = new StackWithCapacity<Momento[]>(20);
        private bool _createUndoGroup = false;
        private List<Momento> m_undoGroup = new List<Momento>();
        private bool _enabled = true;
        private static bool _ignoreEvents = false;
        private static ServiceUndo _activeUndoStack = null;
        #endregion

        #region --- Static ctor ---
        /// <summary>
        /// Static ctor
        /// </summary>
        static ServiceUndo()
        {
            _activeUndoStack = null;
            _ignoreEvents = false;
            // Subscribed once per process, so every data model change is routed to whichever
            // instance is active.
            DataModelItem.PropertyChangedValuesGlobal += new EventHandler<PropertyChangedValuesEventArgs>(EventHandlerPropertyChanged); 
        }
        #endregion
    }

    class StackWithCapacity<T>
    {
        #region -- Private Members --
        private int _capacity;
        private List<T> _items = new List<T>();
        #endregion

        #region -- Public Methods --
        /// <summary>
        /// Creates a stack with a limited capacity
        /// </summary>
        /// <param name="capacity">Maximum number of items that can be stored; > 0 only</param>
        public StackWithCapacity(int capacity)
        {
            _capacity = capacity;
        }

        /// <summary>
        /// Number of items on the stack
        /// </summary>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// Clears the stack
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Pushes an item onto the stack; if the stack has reached
        /// its maximum capacity, the oldest item is removed
        /// </summary>
        /// <param name="item"></param>
        public void Push(T item)
        {
            _items.Add(item);
            // Removing index 0 shifts the whole list, costing linear time per push once the stack
            // is full.
            if (_items.Count > _capacity)
            {
                _items.RemoveAt(0);
            }
        }

        /// <summary>
        /// Pops the most recent item off the stack
        /// </summary>
        /// <returns>Item that was added to the stack; if the stack
        /// is empty, the default is returned</returns>
        public T Pop()
        {
            if (_items.Count == 0)
            {
                // Returns null for reference types such as Momento[], so callers check Count
                // first.
                return default(T);
            }
            int index = _items.Count - 1;
            T item = _items[index];
            _items.RemoveAt(index);
            return item;
        }
        #endregion
    }
}
