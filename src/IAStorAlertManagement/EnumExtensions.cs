/*
 * Turns an enum value into the text of its Description attribute, or into the member's name when
 * it has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Intel.RST.HSBS.Service.IAStorAlertManagement
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[]) value.GetType().GetField(value.ToString()).
              GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first attribute counts, and inherit is false, so only attributes on the
            // field itself are read.
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
