/*
 * Collects name/value pairs in insertion order for SQLServerConnection, which adds each one to its
 * command by name. Entries can only be appended through AddParameter.
 */
using System.Collections.Generic;

using Talretor.Util;

namespace Talretor.SQLServer.Database
{
    public class SQLServerParameters
    {
        private ICollection<SQLServerParameter> _parameters;
        /// <summary>
        /// Exposed as IEnumerable so callers enumerate the entries; AddParameter is the only method
        /// here that adds to them.
        /// </summary>
        public IEnumerable<SQLServerParameter> Parameters
        {
            get
            {
                return this._parameters;
            }
        }

        public SQLServerParameters()
        {
            this._parameters = new List<SQLServerParameter>();
        }

        public void AddParameter(string name, object value)
        {
            Guard.AgainstNullOrEmpty(name, "name");
            Guard.AgainstNull(value, "value");

            this._parameters.Add(new SQLServerParameter(name, value));
        }

        /// <summary>
        /// Name and Value have private setters, so an entry is fixed once constructed.
        /// </summary>
        public class SQLServerParameter
        {
            public string Name { get; private set; }
            public object Value { get; private set; }

            public SQLServerParameter(string name, object value)
            {
                this.Name = name;
                this.Value = value;
            }
        }
    }
}
