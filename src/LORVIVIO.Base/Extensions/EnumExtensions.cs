using System;
using System.Reflection;

namespace LORVIVIO.Base.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Attribute of the given type on the enum member, or null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            // A value that matches no single named member, such as an undefined number, gives a
            // name with no field. Then null is returned instead of throwing.
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttribute<T>(false);
        }
    }
} // LORVIVIO.Base.Extensions namespace
