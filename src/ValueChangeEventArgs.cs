using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Encapsulates additional arguments for the event that informs subscribers that value has been chagned.
    /// Please user ValueChangedEventHandler delegate type with this type.
    /// </summary>
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction. Under [Serializable], T must itself be
        /// serializable for the args to serialize.
        /// </summary>
        public ValueChangeEventArgs(T varPrev, T varNext)
        {
            Prev = varPrev;
            Next = varNext;
        }

        public T Prev { get; }

        public T Next { get; }
    }
}
