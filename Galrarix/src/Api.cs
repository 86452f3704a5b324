/*
 * Product selection over a product's XML, where each Sku element lists one Value per parameter ID
 * and the chosen values in a ConfigEntity narrow the Sku list. FilterBuyParams turns that into the
 * options each parameter still allows, and BuildFeatureModel returns the data of the single
 * remaining Sku. Both reload the product, flatten the choices with Chosen and filter with Match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Galrarix.Api
{
    public enum ItemType
    {
        Fixed,
        Text,
        List
    }

    /// <summary>
    /// 产品的一个选型参数：List 从 Values 中选，Text 输入，Fixed 只剩一个值
    /// </summary>
    public class ItemValue
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public ItemType Type { get; set; }
        public string Value { get; set; }
        public List<string> Values { get; set; }
    }

    public class ConfigEntityKey
    {
        public string ID { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 用户的选型：产品、刚改变的参数和各参数已选的值
    /// </summary>
    public class ConfigEntity
    {
        public int ProdID { get; set; }
        public int ParamID { get; set; }
        public List<ConfigEntityKey> SelConfigs { get; set; }
    }

    public class FilterBuyParams
    {
        public IList<ItemValue> LectotypeParams { get; set; }
        public bool IsSelected { get; set; }
        public string SkuName { get; set; }
    }

    public class PropertyParamValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 选中的规格：写入模型的属性、源文件名和模型包地址
    /// </summary>
    public class DimensionValue
    {
        public List<PropertyParamValue> Properties { get; set; }
        public string SkuName { get; set; }
        public string SourceFileName { get; set; }
        public string ModelUrl { get; set; }
    }

    /// <summary>
    /// 产品选型：按已选的值筛选产品的规格
    /// </summary>
    public static class ProdLib
    {
        /// <summary>
        /// 每个 List 参数的可选值是其余参数已选值仍允许的规格中的值，只剩一个时为 Fixed；Text 参数不参与筛选。
        /// 已选值只剩一个规格时 IsSelected 为 true，SkuName 为其名称。
        /// </summary>
        public static FilterBuyParams FilterBuyParams(ConfigEntity config, bool isOffLine)
        {
            XElement product = PartsLibraryClass.LoadProduct(config.ProdID, isOffLine);
            Dictionary<string, string> chosen = Chosen(config);
            List<ItemValue> items = new List<ItemValue>();
            foreach (XElement param in product.Elements("Param"))
            {
                // Every parameter starts as Text; only those marked List in the XML are narrowed
                // below.
                ItemValue item = new ItemValue() { ID = (string)param.Attribute("ID"), Name = (string)param.Attribute("Name"), Type = ItemType.Text };
                string value;
                // An empty string stands for not chosen, here and in Match.
                item.Value = chosen.TryGetValue(item.ID, out value) ? value : "";
                if ((string)param.Attribute("Type") == "List")
                {
                    // Options come from Skus matching every other choice but not this parameter's
                    // own, so a choice can still be changed. E.g. Skus (A=1,B=x), (A=1,B=y),
                    // (A=2,B=y) with B=y chosen give A the options 1 and 2, and give B, with A
                    // unchosen, x and y.
                    item.Values = Match(product, chosen, item.ID).Select(sku => SkuValue(sku, item.ID)).Distinct().ToList();
                    // One option left makes the parameter Fixed at that value; with no matching
                    // Sku the list is empty, stays List and the value is cleared.
                    item.Type = item.Values.Count == 1 ? ItemType.Fixed : ItemType.List;
                    if (item.Type == ItemType.Fixed)
                    {
                        item.Value = item.Values[0];
                    }
                    else if (!item.Values.Contains(item.Value))
                    {
                        // A chosen value that the other choices now exclude is dropped.
                        item.Value = "";
                    }
                }
                items.Add(item);
            }
            List<XElement> skus = Match(product, chosen, null);
            return new FilterBuyParams()
            {
                LectotypeParams = items,
                IsSelected = skus.Count == 1,
                SkuName = skus.Count == 1 ? (string)skus[0].Attribute("Name") : null
            };
        }

        /// <summary>
        /// 已选值只剩一个规格时返回它，连同各 Text 参数的名称和输入值作为属性；否则返回 null
        /// </summary>
        public static DimensionValue BuildFeatureModel(ConfigEntity config, bool isOffLine)
        {
            XElement product = PartsLibraryClass.LoadProduct(config.ProdID, isOffLine);
            Dictionary<string, string> chosen = Chosen(config);
            List<XElement> skus = Match(product, chosen, null);
            // Too few choices leave several Skus and contradicting ones leave none; both give
            // null.
            if (skus.Count != 1)
            {
                return null;
            }
            // Properties start with the Sku's own Property elements and Text parameters are
            // appended after them; ModelUrl is the Sku's Package path under the data source.
            DimensionValue dval = new DimensionValue()
            {
                SkuName = (string)skus[0].Attribute("Name"),
                SourceFileName = (string)skus[0].Attribute("SourceFileName"),
                ModelUrl = PartsLibraryClass.DataSource(isOffLine) + (string)skus[0].Attribute("Package"),
                Properties = skus[0].Elements("Property").Select(x => new PropertyParamValue() { Name = (string)x.Attribute("Name"), Value = (string)x.Attribute("Value") }).ToList()
            };
            foreach (XElement param in product.Elements("Param").Where(x => (string)x.Attribute("Type") == "Text"))
            {
                string value;
                // A Text parameter left unchosen is still written, with an empty value.
                dval.Properties.Add(new PropertyParamValue() { Name = (string)param.Attribute("Name"), Value = chosen.TryGetValue((string)param.Attribute("ID"), out value) ? value : "" });
            }
            return dval;
        }

        static Dictionary<string, string> Chosen(ConfigEntity config)
        {
            Dictionary<string, string> chosen = new Dictionary<string, string>();
            // Missing SelConfigs count as no choices, a null value becomes empty, and a repeated
            // ID keeps its last value.
            foreach (ConfigEntityKey key in config.SelConfigs ?? new List<ConfigEntityKey>())
            {
                chosen[key.ID] = key.Value ?? "";
            }
            return chosen;
        }

        /// <summary>
        /// 符合已选值的规格，不看参数 except 的已选值
        /// </summary>
        static List<XElement> Match(XElement product, Dictionary<string, string> chosen, string except)
        {
            // All only checks the Value elements a Sku has, so a Sku lacking a Value for some
            // chosen parameter still matches.
            return product.Elements("Sku").Where(sku => sku.Elements("Value").All(x =>
            {
                string id = (string)x.Attribute("ID"), value;
                // A Value passes when it belongs to the excluded parameter, when its parameter is
                // unchosen or empty, or when it equals the chosen text exactly.
                return id == except || !chosen.TryGetValue(id, out value) || value == "" || value == x.Value;
            })).ToList();
        }

        static string SkuValue(XElement sku, string id)
        {
            // First throws when a matching Sku has no Value with this ID.
            return sku.Elements("Value").First(x => (string)x.Attribute("ID") == id).Value;
        }
    }
}
