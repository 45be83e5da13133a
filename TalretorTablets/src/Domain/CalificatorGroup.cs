/*
 * Holds a described set of calificators that Json.NET writes with short keys; the list is created
 * on the first add, and All is written only when true.
 */
using Newtonsoft.Json;
using Talretor.Tablets.Json;
using System.Collections.Generic;

namespace Talretor.Tablets.Domain
{
    public class CalificatorGroup
    {
        public int Id { get; set; }
        [JsonProperty("D")]
        public string Description { get; set; }

        public bool All { get; set; }

        [JsonProperty("Ca")]
        public List<Calificator> Calificators { get; set; }

        public void AddCalificator(Calificator calificator)
        {
            // Calificators can still be null on a group that never had one added.
            if(Calificators == null)
            {
                Calificators = new List<Calificator>();
            }
            Calificators.Add(calificator);
        }

        /// <summary>
        /// Json.NET finds this by name, so a false All is left out of the output.
        /// </summary>
        public bool ShouldSerializeAll()
        {
            return All;
        }
    }
}
