using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Talretor.Tablets.Domain
{
    public class OrderLine
    {
        /// <summary>
        /// Identifier of the ticket. It should be unique. A hash of time, product and table id, client is fine;
        /// </summary>
        [JsonProperty("I")]
        public int Id { get; set; }

        /// <summary>
        /// id of the table where the order line has been added
        /// </summary>
        [JsonIgnore]
        public int TableId { get; set; }

        /// <summary>
        /// Id of the product described in this line.
        /// </summary>
        [JsonProperty("Pr")]
        public string ProductId { get; set; }

        /// <summary>
        /// Product description, it has been hard copied to avoid modifying the table if the operator changes the price after adding a the product to the table.
        /// </summary>
        [JsonProperty("D")]
        public string ProductDescription { get; set; }

        /// <summary>
        /// Amount of product units where the client is charged. Usually a single unit.
        /// </summary>
        [JsonProperty("Q")]
        public double? Quantity { get; set; }

        /// <summary>
        /// Amount of units asked for by the operator.
        /// </summary>
        [JsonProperty("AQ")]
        [JsonConverter(typeof(DoubleConverter))]
        public double AskedQuantity { get; set; }

        /// <summary>
        /// Unit price of the product on the day.
        /// </summary>
        [JsonProperty("U")]
        public double? UnitPrice { get; set; }

        /// <summary>
        /// Price of the line.
        /// </summary>
        [JsonProperty("P")]
        public double? Price { get; set; }

        /// <summary>
        /// Used to determine if the product should appear in the ticket sent to the kitchen or after the close of the table only.
        /// </summary>
        [JsonIgnore]
        public string MakingPlaces { get; set; }

        /// <summary>
        /// Displaying and packaging help, a operator added product will be grouped together with other same product that are part of a invoice, for example a coke, just a coke
        /// 
        /// A normal product sold in the usual fast line of the operator will display as a group (1).
        /// 
        /// Products that part of a menu (with same quantities as the rule of the price group) will display as group (2).
        /// 
        /// Toppings, ingredients and other extra units added to a normal product will display as group (3).
        /// 
        /// Basically you will be asked to group differently different points of the ticket. Not affecting the billing.
        /// </summary>
        [JsonProperty("G")]
        public string Group { get; set; }

        [JsonIgnore]
        public string FamilyId { get; set; }

        [JsonIgnore]
        public string Operator { get; set; }

        [JsonProperty("T")]
        public string Type { get; set; }

        /// <summary>
        /// Price Calificators, for example daytime, workers, retirees, groups, etc
        /// </summary>
        [JsonProperty("Ca")]
        public List<int?> Calificators { get; set; }

        /// <summary>
        /// True if these product ticket has been printed in the past
        /// </summary>
        [JsonProperty(PropertyName = "Pri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Printed { get; set; }

        /// <summary>
        /// If true the product will appear in the kitchen tickets
        /// </summary>
        [JsonProperty(PropertyName = "K", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool Kitchen { get; set; }

        /// <summary>
        /// VAT present in this product (for breakdown in bills)
        /// </summary>
        [JsonIgnore]
        public double Vat { get; set; }

        [JsonIgnore]
        public int CommanderId { get; set; }

        /// <summary>
        /// If this product is part of an subcombined product, the hash code (this product id and chrono) of the father producto
        /// </summary>
        [JsonProperty("Re")]
        [JsonIgnore]
        public int ReferenceId { get; set; }

        /// <summary>
        /// If this product is combined product that is divided in another sub products
        /// </summary>
        [JsonProperty("Su")]
        public List<OrderLine> Sublines { get; set; }

        public OrderLine()
        {

        }

        public void AddSubline(OrderLine subline)
        {
            if (Sublines == null)
            {
                Sublines = new List<OrderLine>();
            }
            Sublines.Add(subline);
        }

        public bool ShouldSerializeQuantity()
        {
            return Quantity != 1;
        }

        public bool ShouldSerializePrice()
        {
            return Price != 0.0;
        }

        public bool ShouldSerializeUnitPrice()
        {
            return UnitPrice != 0.0;
        }

        public bool ShouldSerializeGroup()
        {
            return !"0".Equals(Group);
        }

        public bool ShouldSerializeAskedQuantity()
        {
            return AskedQuantity != 0.0;
        }

        public bool ShouldSerializeType()
        {
            return !"O".Equals(Type);
        }
    }

    #region Client

    /// <summary>
    /// Client of the shop.
    /// </summary>
    public class Client
    {
        public string Id { get; set; }

        public string DNI { get; set; }

        public string Name { get; set; }
    }
    #endregion
}
