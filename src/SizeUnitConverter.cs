/*
 * Lets TypeDescriptor-based code, such as the converter the tests get for SizeUnit, turn strings
 * into SizeUnit values and back. Text is handled here; anything else goes to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Converts <see cref="SizeUnit"/> from text through <see cref="SizeUnit.Parse"/> and to text through <see cref="SizeUnit.ToString()"/>.
    /// </summary>
    public class SizeUnitConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are added; other source types keep the base class's answer.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var strValue = value as string;
            // Non-strings, such as the integer 12 in the tests, reach the base class, which throws
            // NotSupportedException.
            return (null != strValue) ? SizeUnit.Parse(strValue) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a SizeUnit going to string is handled here; "2.0 KB" comes from 2048 bytes.
            return (destinationType == typeof(string) && value is SizeUnit) ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
