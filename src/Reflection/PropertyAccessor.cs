using System;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Provides access to a property.
    /// </summary>
    public abstract class PropertyAccessor
    {
        /// <summary>
        /// Gets the information of the property to access.
        /// </summary>
        protected PropertyInfo PropertyInfo { get; }

        /// <summary>
        /// Gets a value indicating whether the property to access has a setter declaration.
        /// </summary>
        protected bool CanWrite { get; }

        internal PropertyAccessor(PropertyInfo objInfo)
        {
            PropertyInfo = objInfo;
            // Requires a public setter: a property with only a non-public setter counts as
            // read-only.
            CanWrite = objInfo.CanWrite && objInfo.GetSetMethod() != null;
        }

        /// <summary>
        /// Sets the value of the property to access.
        /// </summary>
        /// <param name="setValue">The method used to set value.</param>
        /// <exception cref="System.InvalidOperationException">The target property has no public setter.</exception>
        protected void SetValue(Action setValue)
        {
            if (this.CanWrite)
            {
                setValue();
            }
            else
            {
                throw new InvalidOperationException("Property '" + PropertyInfo.Name + "' does not have a setter and cannot be assigned a new value");
            }
        }
    }
}
