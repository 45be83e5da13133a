using Talretor.Tablets.Json;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Talretor.Tablets.Domain
{
    /// <summary>
    /// Description of product data.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Unique id that identifies this product in the system
        /// </summary>
        [JsonProperty("I")]
        public string Id { get; set; }

        /// <summary>
        /// Descriptive text that identifies this product buy its characteristics, for example the dimensions of a product.
        /// </summary>
        [JsonProperty("D")]
        public string Description { get; set; }

        /// <summary>
        /// Text that will be shown to the user as the display name for this product, for example in the buttons.
        /// </summary>
        [JsonProperty("S")]
        public string ShowDescription { get; set; }

        /// <summary>
        /// If this product will be shown as a button, most clients will show a button that branches into diferent price options, those "sub-products" will have this field filled in
        /// with the id of the father product.
        /// </summary>
        [JsonIgnore]
        public string FamilyId { get; set; }

        /// <summary>
        /// Type of product, see Talretor.Products.Domain.Product PVP_X fields.
        /// </summary>
        [JsonProperty("T")]
        public string Type { get; set; }

        /// <summary>
        /// Prices used in the system, there are 10 price posibilities, in fact this list usually will be built with the value of the PVP_X fields in Talretor.Products.Domain.Product
        /// </summary>
        [JsonProperty(PropertyName = "P", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(DoubleArrayConverter))]
        public double[] PvpList { get; set; }

        /// <summary>
        /// If it is true, the operator can sell this product, if it is false the product will appear in the kitchen ticket but will not be able to be billed.
        /// </summary>
        [JsonProperty(PropertyName = "Se", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        [JsonConverter(typeof(BoolConverter))]
        public bool Sellable { get; set; }

        /// <summary>
        /// A comma separated list of the service places where the product will be prepared, you can define diferent product makings for each product, the product will be sent to all the making points
        /// defined.
        /// </summary>
        [JsonIgnore]
        public string MakingPlaces { get; set; }

        /// <summary>
        /// After selling the product, this value will be used to calculate VAT and other taxes.
        /// </summary>
        [JsonIgnore]
        public double Vat { get; set; }

        /// <summary>
        /// If true the client will be able to add to the product lists of preset supplements (French fries, toasted bread, etc)
        /// </summary>
        [JsonProperty(PropertyName = "HasSup", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        [JsonConverter(typeof(BoolConverter))]
        public bool HasSupplement { get; set; }
        
        /// <summary>
        /// A combined product is a meta-object that has a preset price option as a base and a preset supplement that is the list of elements for composing the product.
        /// </summary>
        [JsonProperty("Co")]
        public List<CombinedProduct> Combined { get; set; }

        /// <summary>
        /// Base items are those who go in the basement of a pizza, for example
        /// </summary>
        [JsonProperty("Ba")]
        public List<ProductBasic> Basics { get; set; }

        /// <summary>
        /// List of units of this product that will be accessible to the operator as a list of buttons to input complementary or supplemental units, unlike the product basics, the operator will have to choose 
        /// the number of supplements and the client will pay for each unit added.
        /// </summary>
        [JsonProperty("Ext")]
        public List<ProductExtra> Extras { get; set; }

        /// <summary>
        /// Defines if this product should appear in the quick-sell buttons of the operator
        /// </summary>
        [JsonProperty("Fa")]
        public List<ProductFast> FastLines { get; set; }

        [JsonProperty("Me")]
        public Dictionary<string, List<string>> MenuLines { get; set; }

        /// <summary>
        /// When the product is shown as a button, this value will determine the color of the button.
        /// </summary>
        [JsonProperty(PropertyName = "Bg", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("5237992")]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// When the product is shown as a button, this value will determine the color of the button caption.
        /// </summary>
        [JsonProperty(PropertyName = "C", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue("0")]
        public string TextColor { get; set; }

        /// <summary>
        /// Url of a image that will be displayed where the product is shown as a button.
        /// </summary>
        [JsonProperty("Im")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// If true the operator will see a dialog asking for a quantity of the product before adding it to a table
        /// </summary>
        [JsonProperty(PropertyName = "AskQ", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool AskQuantity { get; set; }

        /// <summary>
        /// If true the operator will see a dialog asking for calificators when adding the product to a table.
        /// </summary>
        [JsonProperty(PropertyName = "AskC", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool AskCalificators { get; set; }

        /// <summary>
        /// The place that this product occupies in the GUI, products are ordered by this value ascending.
        /// </summary>
        [JsonProperty(PropertyName = "O", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Order { get; set; }

        /// <summary>
        /// If different than zero the operator must answer the calificator dialog with an answer for every group of calificators, in this case the dialog may be bigger.
        /// </summary>
        [JsonProperty(PropertyName = "OCal", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ObligatoryCalificatorGroup { get; set; }

        /// <summary>
        /// The preset group of calificators used by default in the dialog
        /// </summary>
        [JsonProperty(PropertyName = "DCal", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int DefaultCalificatorGroup { get; set; }

        /// <summary>
        /// This product can be sold only is there is stock available for the day
        /// </summary>
        [JsonProperty(PropertyName = "St", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(BoolConverter))]
        public bool HasDayStock { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Product()
        {
            PvpList = new double[10];
        }

        /// <summary>
        /// Adds a meta-combination object to the list of available combinations for a product.
        /// </summary>
        /// <param name="combined">a child product that will be on the die when the operator clicks the button of the father.</param>
        public void AddCombined(CombinedProduct combined)
        {
            if (Combined == null)
            {
                Combined = new List<CombinedProduct>();
            }
            Combined.Add(combined);
        }

        /// <summary>
        /// Adds a extra object to the list of available extras for a product.
        /// </summary>
        /// <param name="extra">the extra object to be added</param>
        public void AddExtra(ProductExtra extra)
        {
            if (Extras == null)
            {
                Extras = new List<ProductExtra>();
            }
            Extras.Add(extra);
        }

        /// <summary>
        /// Adds a basic object to the list of available basics for a product.
        /// </summary>
        /// <param name="basic">the basic object to be added</param>
        public void AddBasic(ProductBasic basic)
        {
            if (Basics == null)
            {
                Basics = new List<ProductBasic>();
            }
            Basics.Add(basic);
        }

        /// <summary>
        /// Adds a menu line to the product definition.
        /// </summary>
        /// <param name="group">Menu group</param>
        /// <param name="productId">id of the contained product that belongs to the group</param>
        public void AddMenuLine(string group, string productId)
        {
            if (MenuLines == null)
            {
                MenuLines = new Dictionary<string, List<string>>();
            }
            List<string> groupProducts;
            if (!MenuLines.TryGetValue(group, out groupProducts))
            {
                groupProducts = new List<string>();
                MenuLines.Add(group, groupProducts);
            }
            groupProducts.Add(productId);
        }

        /// <summary>
        /// Adds a fast-sell line to the product definition.
        /// </summary>
        /// <param name="productFast">a definition of a fast line inside the product definition</param>
        public void AddFastProduct(ProductFast productFast)
        {
            if(FastLines == null)
            {
                FastLines = new List<ProductFast>();
            }
            FastLines.Add(productFast);
        }

        public bool ShouldSerializeShowDescription()
        {
            return !string.Equals(ShowDescription, Description);
        }

        public bool ShouldSerializePvpList()
        {
            foreach (double price in PvpList)
            {
                if(price != 0.0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ShouldSerializeType()
        {
            return !"O".Equals(Type);
        }
    }
}
