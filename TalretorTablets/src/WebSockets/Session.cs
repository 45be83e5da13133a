/*
 * Per-connection session state: operator id, table id and a map of permission code to flag.
 */
using System;
using System.Collections.Generic;

namespace Talretor.Tablets.WebSockets
{
    public class Session
    {
        public int OperatorId { get; set; }
        public int TableId { get; set; }

        public Dictionary<String, bool> Permissions { get; set; }
    }
}
