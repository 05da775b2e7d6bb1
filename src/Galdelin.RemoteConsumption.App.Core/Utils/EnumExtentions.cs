/*
 * Provides an enum extension that returns the text of a member's DescriptionAttribute, and falls
 * back to the value's ToString when there is none.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Galdelin.RemoteConsumption.App.Core.Utils
{
    public static class EnumExtentions
    {
        public static string GetDescription(this Enum GenericEnum)
        {
            var memberInfo = GenericEnum.GetType().GetMember(GenericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                var _Attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (_Attribs != null && _Attribs.Count() > 0)
                {
                    return ((DescriptionAttribute)_Attribs.ElementAt(0)).Description;
                }
            }
            // Also reached when ToString names no single member, such as a combined flags value or
            // an undefined number, since GetMember then finds nothing.
            return GenericEnum.ToString();
        }
    }
}
