using Talretor.Tablets.Domain.Reserves;
using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talretor.Tablets.Domain
{
    /// <summary>
    /// Description of table where products arrive for the client.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Identifier of the table.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// id of the place that this table is.
        /// </summary>
        [JsonProperty("Pl")]
        public string PlaceId { get; set; }

        /// <summary>
        /// Text that will be shown to the client and reflected in all the paper documents.
        /// </summary>
        [JsonProperty("D")]
        public string Description { get; set; }

        /// <summary>
        /// Used for controlling the need to remember this table for printing a bill.
        /// </summary>
        [JsonProperty(PropertyName = "Pri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool Printed { get; set; }

        /// <summary>
        /// Used for controlling the need to remember this table for printing a bill.
        /// </summary>
        [JsonProperty(PropertyName = "MPri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool MarkedForPrinting { get; set; }

        /// <summary>
        /// List of product lines that are in this table.
        /// </summary>
        [JsonProperty("L")]
        public List<OrderLine> TicketLines { get; set; }

        /// <summary>
        /// How many clients are seated in this table.
        /// </summary>
        [JsonProperty("Din")]
        public int Dinners { get; set; }

        /// <summary>
        /// Local use, indicates if the table is open to the user or not.
        /// </summary>
        [JsonProperty(PropertyName = "Op", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Order of the table in the overview screen.
        /// </summary>
        [JsonProperty("O")]
        public int Order { get; set; }

        /// <summary>
        /// Client client for this table
        /// </summary>
        [JsonProperty("Cl")]
        public Client Client { get; set; }

        /// <summary>
        /// Operator that has this table blocked.
        /// </summary>
        [JsonProperty("Bl")]
        public string BlockOperator { get; set; }

        /// <summary>
        /// True, if the kitchen has been notified about this table
        /// </summary>
        [JsonProperty(PropertyName="K", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool Kitchen { get; set; }

        /// <summary>
        /// List of indentifiers of notification that should be cancelled after adding the products of this table.
        /// </summary>
        [JsonProperty(PropertyName = "No", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> Notifications { get; set; }

        /// <summary>
        /// The next reserve for this table
        /// </summary>
        [JsonProperty(PropertyName = "NR", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Reserve NextReserve { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Table()
        {
            TicketLines = new List<OrderLine>();
            Notifications = new List<int>();
        }

        /// <summary>
        /// Adds a product line to the table, no questions asked.
        /// </summary>
        /// <param name="ticketLine">a record of the feeding of the client</param>
        public void AddLine(OrderLine ticketLine)
        {
            TicketLines.Add(ticketLine);
        }

        /// <summary>
        /// Remembers a notification that will be cancelled upon sending to docuement the content of this table
        /// </summary>
        /// <param name="key">Notification key to be remembered</param>
        public void AddNotification(int key)
        {
            Notifications.Add(key);
        }

        public bool ShouldSerializeBlockOperator()
        {
            return !"".Equals(BlockOperator);
        }
    }
}
