/*
 * Provides static argument checks that throw when a value is null, empty, non-numeric, negative or
 * zero. The numeric checks first confirm the boxed value's type through MathHelper, then compare
 * the value with zero as a double.
 */
using Talretor.Util.Maths;
using System;

namespace Talretor.Util
{
    public class Guard
    {
        public static void AgainstNull(Object arg, String argName)
        {
            if (arg == null) {
                throw new ArgumentNullException(argName + " cannot be null");
            }
        }

        public static void AgainstNullOrEmpty(String arg, String argName)
        {
            AgainstNull(arg, argName);
            // Null has already been rejected, so Equals is never called on a null string.
            if (arg.Equals(String.Empty)) {
                throw new ArgumentException(argName + " cannot be empty");
            }
        }

        public static void AgainstNegative(IComparable arg, String argName)
        {
            if (!MathHelper.IsNumericType(arg)) {
                throw new ArgumentException(argName + " should be a number");
            }
            if (CompareNumbers(arg, 0) < 0) {
                throw new ArgumentException(argName + " cannot be negative");
            }
        }

        public static void AgainstZero(IComparable arg, String argName)
        {
            if (!MathHelper.IsNumericType(arg)) {
                throw new ArgumentException(argName + " should be a number");
            }
            if (CompareNumbers(arg, 0) == 0) {
                throw new ArgumentException(argName + " cannot be zero");
            }
        }

        public static void AgainstZeroOrNegative(IComparable arg, String argName)
        {
            // The negative test runs first, so -3 fails with the "negative" message and 0 fails
            // with the "zero" message.
            AgainstNegative(arg, argName);
            AgainstZero(arg, argName);
        }

        private static int CompareNumbers(Object a, Object b)
        {
            // Both sides become doubles, so any numeric type can be compared with the int literal
            // 0. For example, 5m and 0 become 5.0 and 0.0, and the result is 1.
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }
    }
}
