/*
 * Wraps a byte count as a value type that converts implicitly to and from long, compares by that
 * count, and formats it in binary units from B up to PB. The formatting methods divide by powers
 * of 1024 in double. The ToString overloads pick the largest unit whose threshold the value
 * reaches, and Parse reverses this by scaling a decimal number by the unit's power of 1024.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Value representation of system size unit measured in bytes
    /// </summary>
    [TypeConverter(typeof(SizeUnitConverter))]
    public struct SizeUnit
    {
        private readonly long _Value;

        public SizeUnit(long lValue)
        {
            _Value = lValue;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        /// <summary>
        /// Only a SizeUnit with the same count is equal; a boxed long of the same value is not,
        /// because the is check fails first.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is SizeUnit) && _Value.Equals(((SizeUnit)obj)._Value);
        }

        /// <summary>
        /// Prints the raw count without scaling, e.g. 500 gives "500 B" or "500B".
        /// </summary>
        public string ToB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            return $"{_Value}{strSpaceSeparator}B";
        }

        /// <summary>
        /// strFormat is a composite format that receives the count as argument 0; null falls back
        /// to "{0} B".
        /// </summary>
        public string ToB(string strFormat)
        {
            return string.Format(strFormat ?? "{0} B", _Value);
        }

        public string ToKB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            // Division is done in double, so 1536 gives 1.5 and 1100 gives 1.07421875.
            double dSize = ((double)_Value) / 1024;

            // "#.0#" keeps one or two decimals and drops a leading zero, so 1.5 prints "1.5KB",
            // 1.07421875 prints "1.07KB" and 512 bytes prints ".5KB"; the decimal separator
            // follows the current culture.
            return $"{dSize:#.0#}{strSpaceSeparator}KB";
        }

        public string ToKB(string strFormat)
        {
            double dSize = ((double)_Value) / 1024;
            return string.Format(strFormat ?? "{0:#.0#} KB", dSize);
        }

        public string ToMB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            double dSize = ((double)_Value) / 1024 / 1024;

            return $"{dSize:#.0#}{strSpaceSeparator}MB";
        }

        public string ToMB(string strFormat)
        {
            double dSize = ((double)_Value) / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} MB", dSize);
        }

        public string ToGB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            double dSize = ((double)_Value) / 1024 / 1024 / 1024;

            return $"{dSize:#.0#}{strSpaceSeparator}GB";
        }

        public string ToGB(string strFormat)
        {
            double dSize = ((double)_Value) / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} GB", dSize);
        }

        public string ToTB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            double dSize = ((double)_Value) / 1024 / 1024 / 1024 / 1024;

            return $"{dSize:#.0#}{strSpaceSeparator}TB";
        }

        public string ToTB(string strFormat)
        {
            double dSize = ((double)_Value) / 1024 / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} TB", dSize);
        }

        public string ToPB(bool bWithSpace)
        {
            string strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            // Dividing by 1024 five times is 2^50, so a long, at most about 9.2e18, gives at most
            // about 8192 PB.
            double dSize = ((double)_Value) / 1024 / 1024 / 1024 / 1024 / 1024;

            return $"{dSize:#.0#}{strSpaceSeparator}PB";
        }

        public string ToPB(string strFormat)
        {
            double dSize = ((double)_Value) / 1024 / 1024 / 1024 / 1024 / 1024;
            return string.Format(strFormat ?? "{0:#.0#} PB", dSize);
        }

        /// <summary>
        /// Wraps strNumberFormat into a composite format, e.g. "0.00" with a space gives "{0:0.00}
        /// KB", then passes it to the matching unit's string overload; below 1024 it ignores
        /// strNumberFormat and calls ToB.
        /// </summary>
        public string ToString(string strNumberFormat, bool bWithSpace)
        {
            var strSpaceSeparator = (bWithSpace) ? " " : string.Empty;
            // Thresholds rise by a factor of 1024; from TB on they are computed in long because
            // 1024^4 overflows int, while 1024^3 = 1073741824 still fits.
            if (_Value < 1024)
            {
                // Every negative count is below 1024 and so prints in bytes, e.g. "-2048 B".
                return ToB(bWithSpace);
            }
            else if (_Value < 1024 * 1024)
            {
                return ToKB($"{{0:{strNumberFormat}}}{strSpaceSeparator}KB");
            }
            else if (_Value < 1024 * 1024 * 1024)
            {
                return ToMB($"{{0:{strNumberFormat}}}{strSpaceSeparator}MB");
            }
            else if (_Value < ((long)1024 * 1024 * 1024 * 1024))
            {
                return ToGB($"{{0:{strNumberFormat}}}{strSpaceSeparator}GB");
            }
            else if (_Value < ((long)1024 * 1024 * 1024 * 1024 * 1024))
            {
                return ToTB($"{{0:{strNumberFormat}}}{strSpaceSeparator}TB");
            }
            else
            {
                return ToPB($"{{0:{strNumberFormat}}}{strSpaceSeparator}PB");
            }
        }

        /// <summary>
        /// Gets a default string representation of the structure
        /// </summary>
        public string ToString(bool bWithSpace)
        {
            // Same choice of unit as the overload above but with each unit's fixed "#.0#" format,
            // so 1536 gives "1.5 KB" and 3221225472 gives "3.0 GB".
            if (_Value < 1024)
            {
                return ToB(bWithSpace);
            }
            else if (_Value < 1024 * 1024)
            {
                return ToKB(bWithSpace);
            }
            else if (_Value < 1024 * 1024 * 1024)
            {
                return ToMB(bWithSpace);
            }
            else if (_Value < ((long)1024 * 1024 * 1024 * 1024))
            {
                return ToGB(bWithSpace);
            }
            else if (_Value < ((long)1024 * 1024 * 1024 * 1024 * 1024))
            {
                return ToTB(bWithSpace);
            }
            else
            {
                return ToPB(bWithSpace);
            }
        }

        /// <summary>
        /// Gets a default string representation of the structure
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Implicit conversion of long to SizeUnit
        /// </summary>
        public static implicit operator SizeUnit (long lValue)
        {
            // Lets a long be used wherever a SizeUnit is expected, e.g. SizeUnit s = 1536.
            return new SizeUnit(lValue);
        }

        /// <summary>
        /// Implicit conversion of SizeUnit to long
        /// </summary>
        public static implicit operator long(SizeUnit sValue)
        {
            // Through this conversion, arithmetic and <, > comparisons on SizeUnit operate on the
            // underlying long.
            return sValue._Value;
        }

        public static bool operator ==(SizeUnit sLeft, SizeUnit sRight)
        {
            return sLeft.Equals(sRight);
        }

        public static bool operator !=(SizeUnit sLeft, SizeUnit sRight)
        {
            return !sLeft.Equals(sRight);
        }

        /// <summary>
        /// Parses string using format of "Number Unit" where "Number" is positive Decimal, "Unit" - One of following "", "B", or multiple of "KB", "MB", etc.
        /// "Number" and "Unit" are separated by a space character.
        /// </summary>
        public static SizeUnit Parse(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                throw new ArgumentException("Value must not be null or empty");
            }

            // Collects leading digits, dots and the current culture's decimal separator only. A
            // sign or leading space leaves the number empty, and "KB" alone throws FormatException.
            string strDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            int index = 0;
            for (; index < strValue.Length && (char.IsDigit(strValue[index]) || strValue[index] == '.' || strValue[index] == strDecimalSeparator[0]); index++) { };

            // Both a dot and the current culture's decimal separator read as the decimal point, so
            // "1.5 GB" and this class's own output, such as "1,5 GB", parse in any culture.
            decimal decValue = Convert.ToDecimal(strValue.Substring(0, index).Replace(strDecimalSeparator, "."), CultureInfo.InvariantCulture);
            // The unit match is exact and case-sensitive after trimming, so "1.5 kb" or "1.5 KiB"
            // reaches the default case.
            switch (strValue.Substring(index).Trim())
            {
                case "":
                case "B":
                    // Casting decimal to long truncates toward zero, so "1.5" or "1.5 B" gives 1
                    // byte.
                    return new SizeUnit((long)decValue);
                case "KB":
                    // Scaling happens in decimal before truncation, so "1.5 KB" gives 1536 and
                    // "1.07 KB" gives 1095, not the 1100 that printed it.
                    return new SizeUnit((long)(decValue * 1024));
                case "MB":
                    return new SizeUnit((long)(decValue * 1024 * 1024));
                case "GB":
                    return new SizeUnit((long)(decValue * 1024 * 1024 * 1024));
                case "TB":
                    return new SizeUnit((long)(decValue * 1024 * 1024 * 1024 * 1024));
                case "PB":
                    // A result beyond long's range, such as "9000 PB" at about 1.01e19, throws
                    // OverflowException at the cast.
                    return new SizeUnit((long)(decValue * 1024 * 1024 * 1024 * 1024 * 1024));
                default:
                    // Any other suffix ends here, including lowercase units or extra text after
                    // the unit, as in "1 KB x".
                    throw new ArgumentOutOfRangeException("strUnit", "Unrecognized unit size");
            }
        }
    }
}
