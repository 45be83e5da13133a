/*
 * Caches the reference data loaded at startup: families and products, operators, service places,
 * tables, groups, schedule and init data. The Set methods store each collection and, where lookups
 * are needed, fill an id-keyed map. Most also serialize the collection once with JsonSer into a
 * cached command string. Families are walked recursively through subfamilies, and products through
 * their combined products. An image path not found under C:\ is cleared before serializing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talretor.Tablets.Domain;
using Newtonsoft.Json;

namespace Talretor.Tablets.WebSockets
{
    public class StaticData
    {
        public JsonSerializer JsonSer { get; set; }

        public IEnumerable<Family> FamilyTree { get; set; }
        public IEnumerable<Group> Groups { get; set; }
        public IEnumerable<Operator> Operators { get; set; }
        public IEnumerable<ServicePlace> ServicePlaces { get; set; }

        /// <summary>
        /// The lookup maps are public fields; the constructor creates them empty and the Set
        /// methods add to them.
        /// </summary>
        public IDictionary<String, Operator> OperatorMap;
        public IDictionary<string, Family> FamilyMap;
        public IDictionary<string, Product> ProductMap;
        public IDictionary<string, ServicePlace> ServicePlaceMap;
        public IDictionary<int, Table> TableMap;

        public InitData InitData { get; set; }
        public IDictionary<int, int>[,] Schedule { get; set; }

        public String FamilyTreeCommand { get; set; }
        public String ScheduleCommand { get; set; }
        public String ServicePlacesCommand { get; set; }
        public String OperatorsCommand { get; set; }
        public String GroupsCommand { get; set; }
        public String InitDataCommand { get; set; }

        public StaticData()
        {
            OperatorMap = new Dictionary<string, Operator>();
            FamilyMap = new Dictionary<string, Family>();
            ServicePlaceMap = new Dictionary<string, ServicePlace>();
            TableMap = new Dictionary<int, Table>();
            ProductMap = new Dictionary<string, Product>();
        }

        /// <summary>
        /// Repeated calls merge into OperatorMap: an id already present keeps its existing object
        /// and only its Active flag is updated, new ids are added, and ids missing from the new
        /// list stay in the map.
        /// </summary>
        public void SetOperators(IEnumerable<Operator> operators)
        {
            Operators = operators;
            foreach (Operator o in Operators)
            {
                Operator similar;
                if (OperatorMap.TryGetValue(o.Id, out similar))
                {
                    similar.Active = o.Active;
                }
                else
                {
                    OperatorMap.Add(o.Id, o);
                }
            }

            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    // Serializes the new list, not the map, so OperatorsCommand holds the newly
                    // loaded objects even where the map keeps older ones.
                    JsonSer.Serialize(jsonWriter, Operators);
                    OperatorsCommand = stringWriter.ToString();
                }
            }
        }

        public void SetGroups(IEnumerable<Group> groups)
        {
            Groups = groups;

            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    JsonSer.Serialize(jsonWriter, Groups);
                    GroupsCommand = stringWriter.ToString();
                }
            }
        }

        public void SetInitData(InitData initData)
        {
            InitData = initData;
            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    JsonSer.Serialize(jsonWriter, InitData);
                    InitDataCommand = stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// FamilyMap.Add throws on a duplicate family id, which stops the walk before
        /// FamilyTreeCommand is built.
        /// </summary>
        public void SetFamilyTree(IEnumerable<Family> familyTree)
        {
            FamilyTree = familyTree;
            foreach (Family f in familyTree)
            {
                AddFamily(f);
            }

            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    // Serialized after the walk, so image URLs cleared by AddFamily and AddProduct
                    // are absent from FamilyTreeCommand.
                    JsonSer.Serialize(jsonWriter, FamilyTree);
                    FamilyTreeCommand = stringWriter.ToString();
                }
            }
        }

        public void SetSchedule(Dictionary<int, int>[,] schedule)
        {
            Schedule = schedule;

            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    // Json.NET writes the two-dimensional array as nested arrays of dictionaries.
                    JsonSer.Serialize(jsonWriter, Schedule);
                    ScheduleCommand = stringWriter.ToString();
                }
            }
        }
        
        /// <summary>
        /// Registers the family before its subfamilies and products, depth first; subfamilies are
        /// fully walked before this family's image is checked.
        /// </summary>
        private void AddFamily(Family family)
        {
            FamilyMap.Add(family.Id, family);
            if (family.Subfamilies != null)
            {
                foreach (Family sf in family.Subfamilies)
                {
                    AddFamily(sf);
                }
            }

            // Image URLs are checked relative to C:\, e.g. "img/a.png" is looked up as
            // C:\img/a.png; if absent, the URL is nulled so the serialized tree carries none.
            if ( family.ImageUrl != null && !File.Exists( "C:\\" + family.ImageUrl ) ) {
	            family.ImageUrl = null;
            }

            if (family.Products != null)
            {
                foreach (Product p in family.Products)
                {
                    AddProduct(p);
                }
            }
        }

        /// <summary>
        /// Duplicate product ids do not stop the walk: the duplicate still has its image checked
        /// and its combined products visited.
        /// </summary>
        private void AddProduct(Product product)
        {
            try
            {
                ProductMap.Add(product.Id, product);
            }
            catch (Exception)
            {
                // A product already in the map keeps its first entry.
            }

            if ( product.ImageUrl != null && !File.Exists( "C:\\" + product.ImageUrl ) ) {
	            product.ImageUrl = null;
            }

            if (product.Combined != null)
            {
                foreach (Product p in product.Combined)
                {
                    AddProduct(p);
                }
            }
        }

        /// <summary>
        /// ServicePlaceMap.Add throws on a duplicate service place id, before ServicePlacesCommand
        /// is built.
        /// </summary>
        public void SetServicePlaces(IEnumerable<ServicePlace> servicePlaces)
        {
            ServicePlaces = servicePlaces;

            foreach (ServicePlace sp in servicePlaces)
            {
                ServicePlaceMap.Add(sp.Id, sp);
            }

            using (var stringWriter = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    JsonSer.Serialize(jsonWriter, ServicePlaces);
                    ServicePlacesCommand = stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Only fills TableMap, throwing on a duplicate id; no command string is cached for tables.
        /// </summary>
        public void SetTables(IEnumerable<Table> tables)
        {
            foreach (Table t in tables)
            {
                TableMap.Add(t.Id, t);
            }
        }
    }
}
