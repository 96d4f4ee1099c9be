using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Reference counting internal state implementation
    /// </summary>
    public class ReferenceCountable<T> : IReferenceCountable
    {
        #region Member data

        private readonly Action<object> _DisposeAction;

        private int _Count = 0;

        #endregion

        #region Initialization

        /// <summary>
        /// Create new instance of the reference counting state
        /// </summary>
        /// <param name="disposeAction">The instance will release the data when is released the last time</param>
        public ReferenceCountable(Action<object> disposeAction)
        {
            _DisposeAction = disposeAction;
            // The creator holds the first reference, so one Release with no AddRef runs the
            // dispose action.
            _Count = 1;
        }

        #endregion

        public int AddRef()
        {
            // Once the count reaches zero it can never be revived. AddRef then throws.
            if (0 == _Count)
            {
                throw new ObjectDisposedException(typeof(T).FullName);
            }

            return ++_Count;
        }

        public int Release(object state = null)
        {
            if (_Count > 0)
            {
                if( 0 == --_Count )
                {
                    // Runs only on the transition to zero, receiving the state passed to that
                    // final Release.
                    _DisposeAction(state);
                }

                return _Count;
            }

            // Releasing more times than referenced throws instead of going negative.
            throw new ObjectDisposedException(typeof(T).FullName);
        }
    }
}
