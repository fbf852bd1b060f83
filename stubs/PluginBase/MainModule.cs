// Stand-in of the host's plug-in API: the host's main module and its enum helper.
using System;
using System.ComponentModel;
using PluginBase;

namespace Books.Common
{
    public class MainModule
    {
        public virtual void HandleRequest(RequestType request)
        {
        }
    }
}

namespace Books.Common.HelperClasses
{
    public static class EnumDescription
    {
        public static string GetDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType()
                .GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
