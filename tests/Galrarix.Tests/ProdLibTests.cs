/*
 * Tests ProdLib against local product data. FilterBuyParams narrows the option values to the SKUs
 * that still match the choices made so far. It fixes options that are left with a single value and
 * reports a selection once exactly one SKU remains. BuildFeatureModel returns that SKU's model and
 * properties, or null otherwise.
 */
using Galrarix.Api;
using System.Collections.Generic;
using Xunit;

namespace Galrarix.Tests
{
    public class ProdLibTests
    {
        /// <summary>
        /// Arguments come in ID/value pairs; an odd count throws at idValues[i + 1].
        /// </summary>
        static ConfigEntity Choose(int prodId, params string[] idValues)
        {
            ConfigEntity config = new ConfigEntity() { ProdID = prodId, SelConfigs = new List<ConfigEntityKey>() };
            for (int i = 0; i < idValues.Length; i += 2)
            {
                config.SelConfigs.Add(new ConfigEntityKey() { ID = idValues[i], Value = idValues[i + 1] });
            }
            return config;
        }

        [Fact]
        public void ChoiceNarrowsTheOtherOptionsAndFixesTheLastChoice()
        {
            // Choosing 12 for option 1 narrows option 2 to 28 or 32, while option 3 stays free
            // text; several SKUs remain, so nothing is selected.
            FilterBuyParams filter = ProdLib.FilterBuyParams(Choose(1001, "1", "12"), true);
            List<ItemValue> items = (List<ItemValue>)filter.LectotypeParams;
            Assert.Equal(new[] { "10", "12" }, items[0].Values);
            Assert.Equal("12", items[0].Value);
            Assert.Equal(ItemType.List, items[1].Type);
            Assert.Equal(new[] { "28", "32" }, items[1].Values);
            Assert.Equal(ItemType.Text, items[2].Type);
            Assert.False(filter.IsSelected);

            // Option 2 = 26 plus a text value leaves only SKU 6000, so option 1 becomes fixed at
            // its single value, 10.
            filter = ProdLib.FilterBuyParams(Choose(1001, "2", "26", "3", "左侧"), true);
            items = (List<ItemValue>)filter.LectotypeParams;
            Assert.Equal(ItemType.Fixed, items[0].Type);
            Assert.Equal("10", items[0].Value);
            Assert.Equal("左侧", items[2].Value);
            Assert.True(filter.IsSelected);
            Assert.Equal("6000", filter.SkuName);
        }

        [Fact]
        public void ProductWithOneSkuIsSelectedBeforeAnyChoice()
        {
            FilterBuyParams filter = ProdLib.FilterBuyParams(new ConfigEntity() { ProdID = 1002 }, true);
            Assert.True(filter.IsSelected);
            Assert.Equal("M8x30", filter.SkuName);
            Assert.Equal(ItemType.Fixed, filter.LectotypeParams[0].Type);
        }

        [Fact]
        public void ModelOfTheChosenSkuCarriesItsPropertiesAndTypedValues()
        {
            DimensionValue dval = ProdLib.BuildFeatureModel(Choose(1001, "1", "12", "2", "32", "3", "左侧"), true);
            Assert.Equal("6201", dval.SkuName);
            Assert.Equal("sw6201", dval.SourceFileName);
            Assert.StartsWith("file:", dval.ModelUrl);
            Assert.EndsWith("/models/1001_6201.zip", dval.ModelUrl);
            // Besides the SKU's material, the text choice comes back as the remark property.
            Assert.Equal(new[] { "材料=GCr15", "备注=左侧" }, dval.Properties.ConvertAll(x => x.Name + "=" + x.Value));
        }

        [Fact]
        public void NoModelWhenTheChoicesLeaveNoneOrSeveralSkus()
        {
            // 10 together with 32 matches no SKU, and 10 alone leaves several; both give no model.
            ConfigEntity none = Choose(1001, "1", "10", "2", "32");
            Assert.False(ProdLib.FilterBuyParams(none, true).IsSelected);
            Assert.Null(ProdLib.BuildFeatureModel(none, true));
            Assert.Null(ProdLib.BuildFeatureModel(Choose(1001, "1", "10"), true));
        }
    }
}
