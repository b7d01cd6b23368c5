using System;

namespace Agilent.CommandExpert.Common
{
    /// <summary>
    /// Extensions for raising events.
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event; does nothing when no handler is attached.
        /// </summary>
        public static void RaiseEvent<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
