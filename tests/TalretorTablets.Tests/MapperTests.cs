/*
 * Holds two test classes. FamilyTreeTests reads the whole family tree from the tests' database
 * through DatabaseReader and flattens it into a dictionary of products by Id. It then checks
 * combined products, types, extras, basics, menu lines and fast lines. Two of its tests build a
 * FamilyTreeMapper of their own with an altered product or fast-line table. ParameterAndJsonTests
 * needs no server: it builds GlobalParameters from a dictionary of parameter strings and
 * serializes domain objects with null values left out. Its checks look at exactly which short
 * property names appear and in what order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talretor.SQLServer.Database;
using Talretor.Tablets.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Json;
using Xunit;

namespace Talretor.Tablets.Tests
{
    /// <summary>
    /// The family tree's rules on the sample data, read from the tests' database as the server reads it.
    /// </summary>
    [Collection("Server")]
    public class FamilyTreeTests
    {
        private MasterDBA MasterDBA { get; }
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts from a freshly read
        /// tree. A later product with the same Id replaces the earlier one.
        /// </summary>
        private Dictionary<string, Product> Products { get; } = new Dictionary<string, Product>();

        public FamilyTreeTests(ServerFixture server)
        {
            MasterDBA = new MasterDBA(server.Db);
            var credentials = new SQLServerCredentials { Host = "localhost", DatabaseName = ServerFixture.Database };
            // The OrderDBA gets credentials naming the test database together with the fixture's
            // open connection.
            Collect(new DatabaseReader(MasterDBA, new OrderDBA(credentials, server.Db)).ReadFamilyTree());
        }

        /// <summary>
        /// Walks depth first and collects subfamilies before a family's own products. When an Id
        /// appears in both a parent and a child, the parent's product is the one kept. Null lists
        /// count as empty.
        /// </summary>
        private void Collect(IEnumerable<Family> families)
        {
            foreach (var family in families)
            {
                Collect(family.Subfamilies ?? new List<Family>());
                foreach (var product in family.Products ?? new List<Product>())
                {
                    Products[product.Id] = product;
                }
            }
        }

        /// <summary>
        /// Projects one field from each combined product of the product, keeping their order. An
        /// unknown id throws KeyNotFoundException.
        /// </summary>
        private string[] Combined(string id, Func<CombinedProduct, string> field)
        {
            return Products[id].Combined.Select(field).ToArray();
        }

        /// <summary>
        /// Takes every table from MasterDBA except products and fast lines, which the caller
        /// supplies so a test can alter them.
        /// </summary>
        private FamilyTreeMapper Mapper(DataTable products, DataTable fast)
        {
            return new FamilyTreeMapper
            {
                FamilyDT = MasterDBA.GetFamilies(), ProductDT = products, BasicDT = MasterDBA.GetBasics(),
                ExtraDT = MasterDBA.GetExtras(), FamilyRegisterDT = MasterDBA.GetFamilyRegister(), MenuDT = MasterDBA.GetMenuLines(), FastDT = fast,
            };
        }

        [Fact]
        public void CombinedProducts_FollowTheirBaseType()
        {
            // The sequence comparisons also check order: product 1001 must list "Solo" before
            // "COLA".
            Assert.Equal(new[] { "Solo", "COLA" }, Combined("1001", combined => combined.SodaDescription));
            Assert.Equal(new[] { "0001", "2001" }, Combined("1001", combined => combined.SecondProductId));
            Assert.Equal(new[] { "Pequena" }, Combined("4001", combined => combined.SodaDescription));
            // Sellable is appended to each description, so one assertion checks both fields of
            // every combined product.
            Assert.Equal(new[] { "Copa:True", "Botella:False" }, Combined("3001", combined => combined.SodaDescription + ":" + combined.Sellable));
            Assert.Equal(new[] { "MEDIA CROQ:True", "RACION CROQ:False" }, Combined("5001", combined => combined.SodaDescription + ":" + combined.Sellable));
        }

        [Fact]
        public void ExtrasAndOptionalBasicsMakeAProductF_AndMenusWithoutLinesO()
        {
            Assert.Equal("F", Products["7003"].Type);
            Assert.Equal(new[] { "7004", "7001" }, Products["7003"].Extras.Select(extra => extra.ProductId));
            Assert.Equal("F", Products["7002"].Type);
            Assert.Equal(new[] { "7001" }, Products["7002"].Basics.Select(basic => basic.ProductId));
            // MenuLines maps a line key to product ids. Here, line "2" of menu 6001 holds 7002 and
            // 7003.
            Assert.Equal(new[] { "7002", "7003" }, Products["6001"].MenuLines["2"]);
            Assert.Equal(new[] { "M", "O" }, new[] { Products["6001"].Type, Products["6002"].Type });
        }

        [Fact]
        public void FastLines_TakeTheirTimesFromDateTimeOrTimeSpan()
        {
            var afternoon = new DateTime(1900, 1, 1, 12, 0, 0);
            // A time from the database comes back on the fixed date 1 January 1900, here at 12:00.
            Assert.Equal(afternoon, Products["2001"].FastLines.Single().StartTime);

            var fast = new DataTable();
            fast.Columns.Add("ProductId", typeof(string));
            fast.Columns.Add("ServicePlaceId", typeof(string));
            fast.Columns.Add("StartTime", typeof(DateTime));
            fast.Columns.Add("EndTime", typeof(DateTime));
            // The hand-built table uses DateTime columns and has times of 20:00 and 23:00, that is
            // 12:00 plus 8 and plus 11 hours.
            fast.Rows.Add("2001", "02", afternoon.AddHours(8), afternoon.AddHours(11));
            // Product 2001 is expected among the own products of the first top-level family.
            // Single fails unless exactly one product and one fast line match.
            var line = Mapper(MasterDBA.GetProducts(), fast).DeserializeFamilyTree()[0].Products.Single(product => product.Id == "2001").FastLines.Single();
            Assert.Equal(new object[] { "02", afternoon.AddHours(8), afternoon.AddHours(11) }, new object[] { line.ServicePlaceId, line.StartTime, line.EndTime });
        }

        [Fact]
        public void AWineWhoseAuxiliaryProductIsMissing_CannotBeSoldThatWay()
        {
            var products = MasterDBA.GetProducts();
            // Single also checks that the row with Id '0000' exists exactly once before it is
            // removed.
            products.Rows.Remove(products.Select("Id = '0000'").Single());
            // Collect overwrites the dictionary entries with the remapped products, so the check
            // that follows reads the tree without product 0000.
            Collect(Mapper(products, MasterDBA.GetFastProductLines()).DeserializeFamilyTree());
            Assert.Equal(new[] { "Copa:False", "Botella:False" }, Combined("3001", combined => combined.SodaDescription + ":" + combined.Sellable));
        }
    }

    public class ParameterAndJsonTests
    {
        /// <summary>
        /// Only MULTI_TARIFA and HOTEL change between calls. Every other parameter is fixed.
        /// </summary>
        private static Dictionary<string, string> Parameters(bool multiTariff, bool hotel)
        {
            var parameters = new Dictionary<string, string>
            {
                ["_LICENCIA"] = "7", ["MAX_PDA"] = "#53", ["MENU_MULTI_SEL"] = "S", ["MULTI_TARIFA"] = multiTariff ? "S" : "N",
                ["MULTI_N_TARIFA"] = "2", ["MULTITARIFA_PERSIS"] = "S", ["MULTI1_TEXTO"] = "Dia&1", ["MULTI2_TEXTO"] = "Noche&2",
                ["CODIGO_CUBIERTO"] = "", ["TEXTO_DOC_A"] = "A", ["TEXTO_DOC_F"] = "F", ["TEXTO_DOC_T"] = "T", ["COCINA_AUTO"] = "S",
                ["CONTROL_MESAS"] = "N", ["FASTFOOD_MODEXTRA"] = "N", ["CAJA_LUGAR"] = "N", ["COMBI_VER_PVP"] = "N", ["CONTROL_STOCK_DIA"] = "N",
                ["HOTEL"] = hotel ? "S" : "N", ["HOTEL_TRANSPASO"] = "A1",
            };
            // Adds HOTEL_TRANSPASO2 to HOTEL_TRANSPASO5 with the values "A2" to "A5". Together
            // with HOTEL_TRANSPASO this gives five codes, A1 to A5.
            for (int i = 2; i <= 5; i++) parameters["HOTEL_TRANSPASO" + i] = "A" + i;
            return parameters;
        }

        private static JObject Serialize(object value)
        {
            // Null properties are dropped, and parsing into a JObject lets the tests compare
            // property names and their order.
            var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return JObject.Parse(writer.ToString());
            }
        }

        [Fact]
        public void GlobalParameters_ReadTariffNamesAndHotelCodesOnlyWhenOn()
        {
            var on = new GlobalParameters(Parameters(true, true));
            // The values "Dia&1" and "Noche&2" are expected to give the names "Dia" and "Noche".
            Assert.Equal(new[] { "Dia", "Noche" }, on.TariffNames);
            Assert.True(on.TariffMultiPersistent);
            Assert.Equal(new[] { "A1", "A2", "A3", "A4", "A5" }, on.HotelCodes);
            var off = new GlobalParameters(Parameters(false, false));
            Assert.Null(off.TariffNames);
            Assert.Empty(off.HotelCodes);
            var json = Serialize(off);
            // With both switches off, exactly these six properties are written, in this order.
            // MulSel is written as 1 for the parameter "S".
            Assert.Equal(new[] { "MulSel", "DocA", "DocF", "DocT", "AutKit", "HoCo" }, json.Properties().Select(property => property.Name));
            Assert.Equal(1, (int)json["MulSel"]);
        }

        [Fact]
        public void Serialization_LeavesOutDefaultsAndWritesNumbersShort()
        {
            var plain = Serialize(new OrderLine { Id = 1, ProductDescription = "Agua", Quantity = 1, UnitPrice = 0, Price = 2.5, Group = "0", Type = "O", Kitchen = true });
            // Quantity 1, UnitPrice 0, Group "0" and Type "O" are all left out, and Kitchen true
            // is written as 1.
            Assert.Equal(new[] { "I", "D", "P", "K" }, plain.Properties().Select(property => property.Name));
            Assert.Equal(1, (int)plain["K"]);
            var full = Serialize(new OrderLine { Id = 2, Quantity = 2, UnitPrice = 1, Price = 2, Group = "1", Type = "F", AskedQuantity = 3 });
            // AskedQuantity 3 must be written as 3, not 3.0.
            Assert.Equal("3", full["AQ"].ToString(Formatting.None));
            Assert.Equal(new[] { "I", "Q", "AQ", "U", "P", "G", "T" }, full.Properties().Select(property => property.Name));

            var product = new Product { Id = "1", Description = "Cola", ShowDescription = "Cola", Type = "O", Sellable = true };
            // ShowDescription equal to Description, Type "O" and Sellable true are all left out.
            Assert.Equal(new[] { "I", "D" }, Serialize(product).Properties().Select(property => property.Name));
            product.PvpList[0] = 1.5;
            product.PvpList[1] = 2;
            // The price list is written with all ten slots, with whole numbers in short form, even
            // when only two are set.
            Assert.Equal("[1.5,2,0,0,0,0,0,0,0,0]", Serialize(product)["P"].ToString(Formatting.None));
            var table = Serialize(new Table { Id = 1, BlockOperator = "" });
            // An empty BlockOperator is not written, and neither is the family's DefaultGroup "0".
            Assert.Null(table["Bl"]);
            Assert.False(Serialize(new Family { Id = "1", DefaultGroup = "0" }).ContainsKey("DG"));
            // Objects with no field set must still serialize without throwing.
            Assert.All(new object[] { new Family(), new Product(), new Table(), new OrderLine() }, unset => Assert.NotNull(Serialize(unset)));
            Assert.False(Serialize(new Operator { Id = "1" }).ContainsKey("HasP"));
            // Checks the two converters on their own: BoolConverter reads 1 as true and
            // DoubleConverter writes 4.25 as is.
            Assert.True(JsonConvert.DeserializeObject<bool>("1", new BoolConverter()));
            Assert.Equal("4.25", JsonConvert.SerializeObject(4.25, new DoubleConverter()));
        }
    }
}
