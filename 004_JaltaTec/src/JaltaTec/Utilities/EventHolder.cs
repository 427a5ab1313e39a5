using System;

namespace JaltaTec.Utilities

{
    /// <summary>
    /// Used to send a action to other scripts without making the other script being aware of the sender.
    /// </summary>
    public class EventHolder<T>
    {
        /// <summary>
        /// Public so listeners can be added or replaced; RunEvent does nothing when it is empty.
        /// </summary>
        public Action<T> Event;

        public void RunEvent(T argument)
        {
            if (Event != null)
            {
                Event(argument);
            }
        }

        public EventHolder(Action<T> action)
        {
            Event = action;
        }
    }
}
