/*
 * Reports whether a boxed value's runtime type is one of the built-in integral or floating-point
 * types held in a fixed set.
 */
using System;
using System.Collections.Generic;

namespace Talretor.Util.Maths
{
    public class MathHelper
    {
        private static HashSet<Type> NumericTypes = new HashSet<Type>() {
            typeof(double),
            typeof(float),
            typeof(int),
            typeof(long),
            typeof(uint),
            typeof(ulong),
            typeof(decimal),
            typeof(byte),
            typeof(sbyte),
            typeof(short),
            typeof(ushort),
        };

        public static bool IsNumericType(Object o)
        {
            // o must not be null, because GetType is called on it.
            return NumericTypes.Contains(o.GetType());
        }
    }
}
