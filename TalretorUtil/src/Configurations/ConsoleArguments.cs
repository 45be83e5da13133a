/*
 * Gives access to command-line arguments either by position or by names that SetNames maps onto
 * positions, and can parse an argument as a boolean. SetNames must be called before any lookup by
 * name, and each call replaces the previous mapping.
 */
using System;
using System.Collections.Generic;

namespace Talretor.Util.Configurations
{
    public class ConsoleArguments
    {
        private String[] Arguments { get; set; }
        private Dictionary<String, int> Names { get; set; }

        public ConsoleArguments(String[] arguments)
        {
            Guard.AgainstNull(arguments, "arguments");
            Names = new Dictionary<String, int>();
            Arguments = arguments;
        }

        public int Count()
        {
            return Arguments.Length;
        }

        public void SetNames(params String[] names)
        {
            Guard.AgainstNull(names, "names");
            Names.Clear();
            for (int i = 0; i < names.Length; i++) {
                // The i-th name maps to the i-th argument, and a duplicate name makes Add throw.
                // For example, after SetNames("host", "verbose"), GetString("verbose") returns
                // argument 1.
                Names.Add(names[i], i);
            }
        }

        public String GetString(String name)
        {
            Guard.AgainstNull(name, "name");
            if (!Names.ContainsKey(name)) {
                throw new ArgumentException("There is no argument with that name");
            } else {
                return GetString(Names[name]);
            }
        }

        public Boolean GetBool(String name)
        {
            return Boolean.Parse(GetString(name));
        }

        public String GetString(int index)
        {
            // An index at or past the end throws, so with two arguments, index 2 fails.
            if (index >= Arguments.Length) {
                throw new ArgumentOutOfRangeException("There is no argument in that position");
            }
            return Arguments[index];
        }

        public Boolean GetBool(int index)
        {
            return bool.Parse(GetString(index));
        }
    }
}
