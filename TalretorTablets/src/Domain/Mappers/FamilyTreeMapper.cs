/*
 * Turns the product database tables held in the seven DataTable properties into an object graph: a
 * tree of Family objects that hold Product objects, some of which carry CombinedProduct variants,
 * extras, optional basic ingredients, menu lines and fast-zone time windows. DeserializeFamilyTree
 * does all the work in one pass per table, in a fixed order: families, family register orders,
 * products, combined-product linking, extras, basics, menu lines and fast products. Lookups
 * between stages go through local dictionaries keyed by Id, so every table property must be set
 * before the call. DeserializeFamily and DeserializeProduct are the per-row converters it relies
 * on, and both cast columns directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using Talretor.Tablets.Domain;

namespace Talretor.Tablets.Domain.Mappers
{
    /// <summary>
    /// Converts the DataTables obtained from Products database data tables into a 
    /// list of FamilyS, each of which groups all of its products.
    /// </summary>
    public class FamilyTreeMapper
    {
        /// <summary>
        /// Id of the first product of the 6 Types group
        /// </summary>
        public const int SixTypesFirstId = 20;

        /// <summary>
        /// Id of the last product of the 6 Types group
        /// </summary>
        public const int SixTypesLastId = 52;

        /// <summary>
        /// A product whose Id is in this set, and whose type is none of the types handled
        /// separately, is collected as a fast product; those products are then tried as the second
        /// half of soda combinations.
        /// </summary>
        public static string[] AuxiliaryIds = { "0001", "0003", "0006" };
        /// <summary>
        /// Each of these Ids is appended to a wine Id to find its combined products, and the
        /// product with the same Id decides whether the combination stays sellable.
        /// </summary>
        public static string[] WineAuxiliaryIds = { "0000", "0002" };
        /// <summary>
        /// Each of these Ids is appended to a tapa Id to find its combined products; a missing or
        /// unsellable product with that Id makes the combination unsellable.
        /// </summary>
        public static string[] TapaAuxiliaryIds = { "0004", "0007" };

        #region Properties

        /// <summary>
        /// The DataTable of families as obtained from the Products database plus added ones for family dependencies.
        /// </summary>
        public DataTable FamilyDT { get; set; }

        /// <summary>
        /// The DataTable of products as obtained from the Products database.
        /// </summary>
        public DataTable ProductDT { get; set; }

        /// <summary>
        /// The DataTable of extra ingredients as obtained from the Products database.
        /// </summary>
        public DataTable ExtraDT { get; set; }

        /// <summary>
        /// The DataTable of basic ingredients as obtained from the Products database.
        /// </summary>
        public DataTable BasicDT { get; set; }

        /// <summary>
        /// The DataTable describing order in which Families must be shown.
        /// </summary>
        public DataTable FamilyRegisterDT { get; set; }

        /// <summary>
        /// A DataTable that gives us information on what areas must be displayed when showing menu products.
        /// </summary>
        public DataTable MenuDT { get; set; }

        /// <summary>
        /// The DataTable with the fast products (products the appear on the FastZone).
        /// </summary>
        public DataTable FastDT { get; set; }

        #endregion

        #region Interface

        /// <summary>
        /// Converts the current data available in the FamilyDT and ProductDT 
        /// tables and creates a list of families with its products, 
        /// dependencies included.
        /// </summary>
        /// <returns>
        /// A list of families
        /// </returns>
        public List<Family> DeserializeFamilyTree()
        {
            // Holds every family by Id, not only leaves, so families can be found by FamilyId
            // while linking parents and attaching products.
            var leafFamilyDictionary = new Dictionary<String, Family>();
            // Holds every product by Id, combined ones included, so extras, basics, menu lines and
            // fast rows can find any product.
            var productDictionary = new Dictionary<String, Product>();
            var combinedDictionary = new Dictionary<string, CombinedProduct>();

            // Products split by ProductType during loading; later stages pair them with combined
            // products by Id.
            var sixTypesProducts = new List<Product>();
            var drinks = new List<Product>();
            var fastProducts = new List<Product>();
            var sodas = new List<Product>();
            var wines = new List<Product>();
            var tapas = new List<Product>();
            var menus = new List<Product>();
            
            var topLevelFamilies = new List<Family>();
            // Families whose parent row comes later in FamilyDT; each entry pairs the parent Id
            // with the child family until every family is known.
            var orphans = new List<dynamic>();

            #region Deserialize families

            
            foreach (DataRow row in FamilyDT.Rows)
            {
                var family = DeserializeFamily(row);
                // Dictionary.Add throws on a duplicate Id, so family Ids in FamilyDT must be
                // unique.
                leafFamilyDictionary.Add(family.Id, family);

                // A null FamilyId or the value "XX" marks a top-level family.
                String superId = row["FamilyId"] is DBNull ? null : (String)row["FamilyId"];

                //Parent Family does not exist
                if (superId == null || superId.Equals("XX"))
                {
                    topLevelFamilies.Add(family);
                }
                else
                {
                    Family auxFamily;

                    //Parent Family exists
                    if (leafFamilyDictionary.TryGetValue(superId, out auxFamily))
                    {
                        auxFamily.AddSubfamily(family);
                    }
                    else
                    {
                        //Parent Family does not exist yet
                        dynamic orphan = new ExpandoObject();
                        orphan.SuperId = superId;
                        orphan.Family = family;
                        orphans.Add(orphan);
                    }
                }
            }

            // Second pass: every family is in the dictionary now, so late parents can be found. An
            // orphan whose parent never appears is attached nowhere and is not returned, though it
            // stays in the dictionary and still receives its products.
            foreach (var orphan in orphans)
            {
                Family auxFamily;

                if (leafFamilyDictionary.TryGetValue(orphan.SuperId, out auxFamily))
                {
                    auxFamily.AddSubfamily(orphan.Family);
                }
            }

            #endregion

            #region Deserialize register familes

            foreach (DataRow row in FamilyRegisterDT.Rows)
            {
                // A register row whose FamilyId matches no family is skipped.
                var familyId = (String)row["FamilyId"];
                Family family;

                //Registers of unknown families are ignored
                if (leafFamilyDictionary.TryGetValue(familyId, out family))
                {
                    var regId = (String)row["RegisterId"];
                    var regOrder = (Int32)row["FamilyOrder"];

                    family.RegisterOrder.Add(regId, regOrder);
                }

            }

            #endregion

            #region Deserialize products

            foreach (DataRow row in ProductDT.Rows)
            {

                var type = (String)row["ProductType"];
                // Read straight from the row to test against AuxiliaryIds; it holds the same value
                // DeserializeProduct puts in product.Id.
                var id = (String)row["Id"];

                // Type "C" rows become CombinedProduct objects; all other rows become plain
                // products.
                if (!type.Equals("C"))
                {
                    var product = new Product();

                    DeserializeProduct(row, product);
                    // Product Ids must be unique across combined and plain rows, or Add throws.
                    productDictionary.Add(product.Id, product);

                    Family family;
                    // A product whose FamilyId matches no family stays in the dictionary but
                    // belongs to no family.
                    if (leafFamilyDictionary.TryGetValue(product.FamilyId, out family))
                    {
                        family.AddProduct(product);
                    }

                    // The type is checked first, so only products with none of these types can be
                    // collected through AuxiliaryIds.
                    if (product.Type.Equals("L"))
                    {
                        sodas.Add(product);
                    }
                    else if (product.Type.Equals("T"))
                    {
                        tapas.Add(product);
                    }
                    else if (product.Type.Equals("V"))
                    {
                        wines.Add(product);
                    }
                    else if (product.Type.Equals("R"))
                    {
                        drinks.Add(product);
                    }
                    else if (product.Type.Equals("Z"))
                    {
                        sixTypesProducts.Add(product);
                    }
                    else if (product.Type.Equals("M"))
                    {
                        menus.Add(product);
                    }
                    else if (Array.IndexOf(AuxiliaryIds, id) >= 0)
                    {
                        fastProducts.Add(product);
                    }
                    
                }
                else
                {
                    var combination = new CombinedProduct();

                    DeserializeProduct(row, combination);
                    // Stored in both dictionaries: the combined one for pairing with base
                    // products, the general one for later lookups by Id.
                    productDictionary.Add(combination.Id, combination);
                    combinedDictionary.Add(combination.Id, combination);
                }
            }


            #endregion


            #region Product dependencies

            // A soda's combinations are found by joining Ids: soda "0100" with dependency "0001"
            // looks up "01000001". A combination that is found is sellable only if it and the
            // dependency both are, and it takes its image and SodaDescription from the dependency.
            foreach (var soda in sodas)
            {
                // The concatenated list is rebuilt for each soda; fast products are tried before
                // drinks.
                foreach (var dep in fastProducts.Concat(drinks).ToList() )
                {
                    var combinedId = soda.Id + dep.Id;
                    CombinedProduct combinedProduct;

                    if (combinedDictionary.TryGetValue(combinedId,out combinedProduct))
                    {
                        combinedProduct.Sellable = combinedProduct.Sellable && dep.Sellable;
                        combinedProduct.FirstProductId = soda.Id;
                        combinedProduct.SecondProductId = dep.Id;
                        combinedProduct.SodaDescription = dep.ShowDescription;
                        combinedProduct.ImageUrl = dep.ImageUrl;

                        soda.AddCombined(combinedProduct);
                    }

                }
            }

            // Each six-types product is tried against the fixed range of second Ids built from
            // SixTypesFirstId to SixTypesLastId.
            foreach (var sixTypesProduct in sixTypesProducts)
            {
                for (int i = SixTypesFirstId; i <= SixTypesLastId; i++)
                {
                    // The loop index stays between 20 and 52, so this always yields a
                    // four-character Id from "0020" to "0052".
                    String auxId = "00" + i.ToString();
                    var combinedId = sixTypesProduct.Id + auxId;
                    CombinedProduct combinedProduct;

                    if (combinedDictionary.TryGetValue(combinedId, out combinedProduct))
                    {
                        combinedProduct.FirstProductId = sixTypesProduct.Id;
                        // If the combined description is longer than the base one, the base
                        // description plus one separator character is cut off the front: base
                        // "GIN" (3) with combined "GIN TONIC" gives Substring(4), "TONIC".
                        // Otherwise the whole combined description is used.
                        if (combinedProduct.Description.Length <= sixTypesProduct.Description.Length)
                        {
                            combinedProduct.SodaDescription = combinedProduct.Description;
                        }
                        else
                        {
                            combinedProduct.SodaDescription = combinedProduct.Description.Substring(sixTypesProduct.Description.Length + 1);
                        }
                        
                        sixTypesProduct.AddCombined(combinedProduct);
                    }
                }
            }

            foreach (var wine in wines)
            {
                foreach (var id in WineAuxiliaryIds)
                {
                    Product auxiliary;
                    // TryGetValue leaves auxiliary null when no product has this Id; the
                    // sellability check below treats that as unsellable.
                    productDictionary.TryGetValue(id, out auxiliary);

                    var combinedId = wine.Id + id;
                    CombinedProduct combinedProduct;

                    if (combinedDictionary.TryGetValue(combinedId, out combinedProduct))
                    {
                        combinedProduct.FirstProductId = wine.Id;
                        // The wine's description plus four characters is taken off the end. For
                        // example, a 13-character combined description with a 5-character wine
                        // gives index 4, so SodaDescription keeps the first 4 characters.
                        int index = combinedProduct.Description.Length - (wine.Description.Length + 4);

                        // A negative index means the combined description is too short, so the
                        // combination is not attached and its sellability is not changed.
                        if (index >= 0)
                        {
                            combinedProduct.Sellable = combinedProduct.Sellable && auxiliary != null && auxiliary.Sellable;
                            combinedProduct.SodaDescription = combinedProduct.Description.Substring(0, index);
                            wine.AddCombined(combinedProduct);
                        }
                    }

                }
            }

            // Unlike the wine pass, a matching tapa combination is always attached; only its
            // sellability depends on the auxiliary product.
            foreach (var tapa in tapas)
            {
                foreach (var id in TapaAuxiliaryIds)
                {
                    var combinedId = tapa.Id + id;
                    CombinedProduct combinedProduct;

                    if (combinedDictionary.TryGetValue(combinedId, out combinedProduct))
                    {
                        combinedProduct.FirstProductId = tapa.Id;
                        // Tapa combinations reuse their own ShowDescription rather than cutting
                        // text out of the description.
                        combinedProduct.SodaDescription = combinedProduct.ShowDescription;
                        tapa.AddCombined(combinedProduct);
                        Product dependentProduct;
                        if (productDictionary.TryGetValue(id, out dependentProduct))
                        {
                            combinedProduct.Sellable = combinedProduct.Sellable && dependentProduct.Sellable;
                        }
                        else
                        {
                            combinedProduct.Sellable = false;
                        }
                    }
                }
            }

            #endregion

            #region Process extra ingredients

            // Each extra row adds an extra to the product named by ExtraGroupId and retypes that
            // product to "F"; rows whose group product is unknown are dropped.
            foreach (DataRow row in ExtraDT.Rows)
            {
                var extraGroup = (String)row["ExtraGroupId"];

                var extra = new ProductExtra();
                extra.ProductId = (String)row["ProductId"];
                extra.FreeTimes = (Int32)row["FreeTimes"];
                extra.Price = (Double)row["Price"];
                extra.MaxQuantity = (Int32)row["MaxQuantity"];

                Product productGroup;
                if (productDictionary.TryGetValue(extraGroup, out productGroup))
                {
                    // The type changes after the type lists were filled, so the pairing passes
                    // above are unaffected, but a menu retyped here no longer passes the "M" check
                    // when menu lines are loaded.
                    productGroup.Type = "F";
                    productGroup.AddExtra(extra);
                }

            }
            
            #endregion

            #region Process fancy basic ingredients

            // Only optional basic ingredients are kept. A product is retyped to "F" only if at
            // least one optional basic row names it.
            foreach (DataRow row in BasicDT.Rows)
            {
                var productId = (String)row["ProductId"];

                var productBasic = new ProductBasic();
                productBasic.ProductId = (String)row["BasicId"];
                productBasic.Quantity = (Double)row["Quantity"];
                productBasic.Optional = (Boolean)row["Optional"];

                Product product;
                if (productDictionary.TryGetValue(productId, out product) && productBasic.Optional)
                {
                    product.Type = "F";
                    product.AddBasic(productBasic);
                }

            }

            #endregion

            #region Process menu lines

            foreach (DataRow row in MenuDT.Rows)
            {
                var ingredientId = (String)row["IngredientId"];
                var groupId = (String)row["GroupId"];
                var menuId = (String)row["MenuId"];

                Product menu;
                // Lines are added only to products still typed "M", so a menu retyped to "F" by an
                // extra or an optional basic gets no lines.
                if (productDictionary.TryGetValue(menuId, out menu) && menu.Type == "M")
                {
                    menu.AddMenuLine(groupId, ingredientId);
                }
            }

            // Walks the menus list collected during product loading, so it also covers menus
            // retyped to "F" above; any whose MenuLines is null is retyped to "O".
            foreach (var menu in menus)
            {
                if (menu.MenuLines == null)
                {
                    menu.Type = "O";
                }
            }

            #endregion

            #region Process Fast products

            // Fast rows attach a service-place time window to a product; a ProductId found in
            // neither dictionary is ignored.
            foreach (DataRow row in FastDT.Rows)
            {
                var prodId = (String)row["ProductId"];

                Product prod = null;
                // The general dictionary is checked first, so a combined product is normally found
                // here as well.
                if (productDictionary.ContainsKey(prodId))
                {
                    prod = productDictionary[prodId];
                }
                else if (combinedDictionary.ContainsKey(prodId))
                {
                    prod = combinedDictionary[prodId];
                }

                if (prod != null)
                {
                    var fastProduct = new ProductFast();

                    fastProduct.ServicePlaceId = (String) row["ServicePlaceId"];
                   
                    //Times in the databaes used to be shown as DateTime, now they are a timespan
                    var startTimeDate = row["StartTime"] as DateTime?;
                    // The "as DateTime?" cast gives null for DBNull or a TimeSpan value, so the
                    // TimeSpan branch runs next. A TimeSpan of 13:30 becomes 13:30 on the fixed
                    // base day. If the value is neither type, StartTime keeps its default.
                    if (startTimeDate.HasValue)
                    {
                        fastProduct.StartTime = startTimeDate.Value;
                    }
                    else
                    {
                        var startTimeSpan = row["StartTime"] as TimeSpan?;
                        if (startTimeSpan.HasValue)
                        {
                            fastProduct.StartTime = new DateTime(1900, 1, 1) + startTimeSpan.Value;
                        }
                    }

                    //Times in the databaes used to be shown as DateTime, now they are a timespan
                    var endTimeDate = row["EndTime"] as DateTime?;
                    // Same conversion as StartTime, applied to EndTime.
                    if (endTimeDate.HasValue)
                    {
                        fastProduct.EndTime = endTimeDate.Value;
                    }
                    else
                    {
                        var endTimeSpan = row["EndTime"] as TimeSpan?;
                        if (endTimeSpan.HasValue)
                        {
                            fastProduct.EndTime = new DateTime(1900, 1, 1) + endTimeSpan.Value;
                        }
                    }

                    prod.AddFastProduct(fastProduct);
                }
            }


            #endregion

            // Only root families are returned; subfamilies and products are reached through them,
            // and products with no known family are not reachable from the result.
            return topLevelFamilies;
        }

        /// <summary>
        /// Converts an instance of a DataRow from the Family DataTable to instance of type 
        /// Family 
        /// </summary>
        /// <param name="row">DataRow to be converted</param>
        /// <returns>An instance of Family</returns>
        public Family DeserializeFamily(DataRow row)
        {

            // Each column is cast directly, so a DBNull in any of these columns throws
            // InvalidCastException.
            var family = new Family();
            family.Id = (String)row["Id"];
            family.Description = (String)row["Description"];
            family.ShowDescription = (String)row["ShowDescription"];
            family.BackgroundColor = (String)row["BackgroundColor"];
            family.TextColor = (String)row["TextColor"];

            String imageUrl = (String)row["FamilyImage"];
            family.DefaultGroup = (String)row["DefaultGroup"];

            // "SINFOTO" means the family has no image and ImageUrl is left unset; otherwise the
            // first three characters are dropped, so "ABCpic.png" becomes "pic.png".
            if (!imageUrl.Equals("SINFOTO"))
            {
                //First 3 characters identify if
                //It is a personal family or a restaurant family
                imageUrl = imageUrl.Substring(3);
                family.ImageUrl = imageUrl;
            }

            return family;
        }

        /// <summary>
        /// Fills an instance of type Product with the values of a DataRow from the Product DataTable.
        /// </summary>
        /// <param name="row">DataRow to be converted</param>
        /// <param name="product">Product to be filled</param>
        public void DeserializeProduct(DataRow row, Product product)
        {
            // Used for both plain and combined rows, so a CombinedProduct gets the same base
            // fields as any product.
            product.Id = (String)row["Id"];
            product.Description = (String)row["Description"];
            product.ShowDescription = (String)row["ShowDescription"];
            product.Type = (String)row["ProductType"];
            product.FamilyId = (String)row["FamilyId"];

            // Columns Pvp1 to Pvp10 fill PvpList indexes 0 to 9, so PvpList must already hold at
            // least ten slots.
            for (int i = 0; i < 10; i++)
            {
                product.PvpList[i] = (Double) row[ string.Format("Pvp{0}" , i + 1)];
            }

            product.Sellable = (Boolean)row["Sellable"];
            product.MakingPlaces = (String)row["MakingPlaces"];
            product.Vat = (Double) row["Vat"];
            product.AskQuantity = (Boolean) row["AskQuantity"];
            product.AskCalificators = (Boolean) row["AskCalificators"];
            product.BackgroundColor = (String) row["BackgroundColor"];
            product.TextColor = (String)row["TextColor"];
            product.Order = (Int32) row["ProductOrder"];
            product.ObligatoryCalificatorGroup = (Int32)row["ObligatoryCalificator"];
            product.DefaultCalificatorGroup = (Int32) row["DefaultCalificator"];
            // A null DayStock means no day stock, and a positive value means the product has day
            // stock; zero or negative also gives false.
            if (row["DayStock"] == DBNull.Value)
            {
                product.HasDayStock = false;
            }else{
                product.HasDayStock= (Double)row["DayStock"] > 0;
            }
            // HasSupplement is read only for menus and is true only when the column equals exactly
            // 1.
            if (product.Type == "M")
            {
                product.HasSupplement = (Double)row["HasSupplement"] == 1;
            }

            var imgUrl = (String)row["ProductImage"];

            // The same image rule as families: "SINFOTO" leaves ImageUrl unset, and any other
            // value loses its first three characters.
            if (!imgUrl.Equals("SINFOTO"))
            {
                //First 3 characters identify if
                //It is a personal family or a restaurant family
                imgUrl = imgUrl.Substring(3);
                product.ImageUrl = imgUrl;
            }

        }


        #endregion
    }

}
