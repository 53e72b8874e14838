using System;

namespace Tools
{
    /// <summary>
    /// Conversions between enums and the numbers and names that stand for them on the wire and in
    /// client messages.
    /// </summary>
    public static class EnumTools
    {
        /// <summary>
        /// A plain cast, so a number the enum does not list comes back as that number.
        /// </summary>
        public static T EnumFromValue<T>(int value) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// Names are matched as the enum spells them; an unknown name throws ArgumentException.
        /// </summary>
        public static T EnumFromName<T>(string name) where T : struct, Enum
        {
            return Enum.Parse<T>(name);
        }

        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}
