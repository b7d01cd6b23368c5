using System;
using System.Linq;
using System.Reflection;

namespace Agilent.CommandExpert.Common.Services
{
  /// <summary>
  /// The UndoEventArgs class holds the collection of momntos resulting from an event
  /// triggered by a property change in an observable notification implementation, which
  /// is data bindings using the MVC paradigm.
  /// </summary>
  public class UndoEventArgs : EventArgs
  {

    /// <summary>
    /// The array is stored as given, so one event can carry several property changes together.
    /// </summary>
    public UndoEventArgs(Momento[] data)
    {
      Data = data;
    }

    public Momento[] Data { get; private set; }
  }

  /// <summary>
  /// The Momento class holds single data bit about changing property values on all
  /// kinds of .NET ObservableCollection types.  A momento is pushed on the stack following
  /// a PropertyChanged event from an implementation of the INotifyPropertyChanged
  /// interface.  The member variables are semi-self documenting.
  /// </summary>
  public class Momento
  {
    /// <summary>
    /// The object whose property changed. m_info names the property, and the new and old values are
    /// kept so the change can be reapplied or reversed.
    /// </summary>
    public object m_data;
    public PropertyInfo m_info;
    public object m_valueNew;
    public object m_valueOld;
  }

}
