using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Provides access to an instance property of a specified type.
    /// </summary>
    /// <typeparam name="T">Type of the value of the property to access.</typeparam>
    public class InstancePropertyAccessor<T> : PropertyAccessor
    {
        private readonly Func<object, T> _GetValue;
        private readonly Action<object, T> _SetValue;

        /// <summary>
        /// Initialize a new instance of InstancePropertyAccessor class.
        /// </summary>
        /// <param name="objInfo">The metadata of the property to access.</param>
        protected InstancePropertyAccessor(PropertyInfo objInfo)
            : base(objInfo)
        {
            // The getter is always compiled; a property with no getter fails here at construction.
            this._GetValue = CompileGetter(objInfo);
            if (this.CanWrite)
            {
                this._SetValue = CompileSetter(objInfo);
            }
        }

        /// <summary>
        /// Gets the value of the property to access from the specified owner.
        /// </summary>
        /// <param name="objOwner">The instance which from its field the value of the property to access to.</param>
        /// <returns>The return value of the method to access.</returns>
        protected virtual T GetValue(object objOwner)
        {
            return this._GetValue(objOwner);
        }

        /// <summary>
        /// Sets the value of the property to access from the specified owner.
        /// </summary>
        /// <param name="objOwner">The instance which to its field the value of the property to access to.</param>
        /// <param name="objValue">The value to assign.</param>
        protected virtual void SetValue(object objOwner, T objValue)
        {
            // Goes through the base check, so a read-only property throws
            // InvalidOperationException instead of calling a null delegate.
            this.SetValue(() => this._SetValue(objOwner, objValue));
        }

        #region Compiling

        private static Func<object, T> CompileGetter(PropertyInfo objInfo)
        {
            ParameterExpression ownerParam = Expression.Parameter(typeof(object), "OwnerParam");

            var expr = Expression.Lambda<Func<object, T>>(
                Expression.Convert(
                    Expression.Property(Expression.Convert(ownerParam, objInfo.DeclaringType), objInfo),
                    typeof(T)),
                ownerParam);

            return expr.Compile();
        }

        private static Action<object, T> CompileSetter(PropertyInfo objInfo)
        {
            ParameterExpression ownerParam = Expression.Parameter(typeof(object), "OwnerParam");
            ParameterExpression valueParam = Expression.Parameter(typeof(T), "ValueParam");

            var expr = Expression.Lambda<Action<object, T>>(
                Expression.Assign(
                    Expression.Property(Expression.Convert(ownerParam, objInfo.DeclaringType), objInfo),
                    Expression.Convert(valueParam, objInfo.PropertyType)),
                ownerParam, valueParam);

            return expr.Compile();
        }

        #endregion
    }
}
