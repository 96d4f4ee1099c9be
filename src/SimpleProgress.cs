using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Provides an <see cref="System.IProgress{T}"/> that invokes a callback for each reported progress value.
    /// </summary>
    /// <typeparam name="T">Specifies the type of the progress report value</typeparam>
    public class SimpleProgress<T> : IProgress<T>
    {
        private readonly Action<T> _Handler;
        public event EventHandler<T> ProgressChanged;

        /// <summary>
        /// With no handler, reports reach only ProgressChanged subscribers.
        /// </summary>
        public SimpleProgress()
        {
        }

        public SimpleProgress(Action<T> fnHandler)
        {
            _Handler = fnHandler ?? throw new ArgumentNullException(nameof(fnHandler));
        }

        protected virtual void OnReport(T varValue)
        {
            // The handler and the event run synchronously on the reporting thread, handler first.
            _Handler?.Invoke(varValue);
            ProgressChanged?.Invoke(this, varValue);
        }

        /// <summary>
        /// Explicit implementation: Report is reachable only through IProgress&lt;T&gt;.
        /// </summary>
        void IProgress<T>.Report(T varValue)
        {
            OnReport(varValue);
        }
    }
}
