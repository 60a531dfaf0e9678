/*
 * Converts between radians stored in a float and the degree text used in data files and editors;
 * any other value goes to SingleConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// An angle kept in radians but written in data files and shown in editors in degrees.
    /// </summary>
    public class AngleConverter : SingleConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                float degrees = float.Parse(text.Trim(), NumberStyles.Float, culture ?? CultureInfo.InvariantCulture);
                // "90" becomes 1.5707964 radians; text that is not a number makes float.Parse
                // throw.
                return (float)(degrees * Math.PI / 180.0);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is float radians)
            {
                // Rounding to 4 places turns 1.5707964 back into 90 rather than a long tail of
                // digits; a null culture means invariant.
                double degrees = Math.Round(radians * 180.0 / Math.PI, 4);
                return degrees.ToString(culture ?? CultureInfo.InvariantCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
