using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Provides access to a static property of a specified type.
    /// </summary>
    /// <typeparam name="T">Type of the value of the property to access.</typeparam>
    public class StaticPropertyAccessor<T> : PropertyAccessor
    {
        private readonly Func<T> _GetValue;
        private readonly Action<T> _SetValue;

        /// <summary>
        /// Initialize a new instance of StaticPropertyAccessor class.
        /// </summary>
        /// <param name="objInfo">The metadata of the property to access.</param>
        protected StaticPropertyAccessor(PropertyInfo objInfo)
            : base(objInfo)
        {
            this._GetValue = CompileGetter(objInfo);
            if (this.CanWrite)
            {
                this._SetValue = CompileSetter(objInfo);
            }
        }

        /// <summary>
        /// Gets the value of the property to access.
        /// </summary>
        protected virtual T GetValue()
        {
            return this._GetValue();
        }

        /// <summary>
        /// Sets the value of the property to access.
        /// </summary>
        /// <param name="objValue">The value to assign.</param>
        protected virtual void SetValue(T objValue)
        {
            base.SetValue(() => this._SetValue(objValue));
        }

        #region Compiling

        private static Func<T> CompileGetter(PropertyInfo objInfo)
        {
            // A null instance makes this a static property access; using an instance property here
            // fails when the expression is built.
            var expr = Expression.Lambda<Func<T>>(
                Expression.Convert(Expression.Property(null, objInfo), typeof(T)));

            return expr.Compile();
        }

        private static Action<T> CompileSetter(PropertyInfo objInfo)
        {
            ParameterExpression valueParam = Expression.Parameter(typeof(T), "ValueParam");

            var expr = Expression.Lambda<Action<T>>(
                Expression.Assign(
                    Expression.Property(null, objInfo),
                    Expression.Convert(valueParam, objInfo.PropertyType)),
                valueParam);

            return expr.Compile();
        }

        #endregion
    }
}
