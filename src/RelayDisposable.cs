/*
 * Wraps one disposable object so that it is disposed with the wrapper, unless Relay hands
 * ownership back first, after which Dispose does nothing.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Supports releasing ownership of managed disposable resource
    /// </summary>
    public class RelayDisposable<T> : IDisposable
        where T : class, IDisposable
    {
        private T _Disposable;

        public RelayDisposable(T objDisposable)
        {
            _Disposable = objDisposable;
        }

        public T Value => _Disposable;

        /// <summary>
        /// Releases ownership of managed disposable resource
        /// </summary>
        public T Relay()
        {
            if (null == _Disposable)
            {
                throw new InvalidOperationException(string.Format("{0} disposable already relayed or not initialized", typeof(T)));
            }

            var result = _Disposable;
            // Clearing the field is what hands off ownership: Dispose skips a null field, and a
            // second Relay throws.
            _Disposable = null;
            return result;
        }

        public void Dispose()
        {
            _Disposable?.Dispose();
        }
    }
}
