/*
 * Holds an upcoming reservation shown on a table. Its JSON names shorten ClientName, Date and
 * Diners, while Id keeps its own name.
 */
using Newtonsoft.Json;
using System;

namespace Talretor.Tablets.Domain.Reserves
{
    public class Reserve
    {
        public int Id { get; set; }
        [JsonProperty("Na")]
        public string ClientName { get; set; }
        [JsonProperty("D")]
        public DateTime Date { get; set; }
        [JsonProperty("Di")]
        public int Diners { get; set; }

        public Reserve()
        {
        }
    }
}
