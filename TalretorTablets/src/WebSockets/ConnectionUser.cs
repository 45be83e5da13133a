/*
 * Holds the operator, register id and connection token attached to a connection.
 */
using System;
using Fleck;
using Talretor.Tablets.Domain;

namespace Talretor.Tablets.WebSockets
{
    public class ConnectionUser
    {
        public Operator Operator { get; set; }
        public String RegisterId { get; set; }
        public String ConnectionToken { get; set; }
    }
}
