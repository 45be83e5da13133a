/*
 * Bundles the payment ways, printing modifiers and group permissions loaded at startup, serialized
 * under short JSON keys PW, PM and Perm.
 */
using System;
using System.Collections.Generic;
using Talretor.Tablets.Domain;
using Newtonsoft.Json;

namespace Talretor.Tablets.WebSockets
{
    public class InitData
    {
        [JsonProperty("PW")]
        public IEnumerable<PaymentWay> PaymentWays { get; set; }

        [JsonProperty("PM")]
        public IEnumerable<PrintingModifier> PrintingModifiers { get; set; }

        [JsonProperty("Perm")]
        public IDictionary<String, Dictionary<String, GroupPermission>> GroupPermissions { get; set; }
    }
}
