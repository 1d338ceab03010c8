/*
 * Checks cart and order line arithmetic: rounding of the sale price to a step, and KDV taken out
 * of a price that already includes it. The first test goes through the real settings and product
 * services, while the others build items directly. One test records PropertyChanged names to show
 * that changing Quantity or UnitPrice also announces the derived totals.
 */
using System.ComponentModel;
using BoruSatisProgrami.Models;
using BoruSatisProgrami.Services;
using Xunit;

namespace BoruSatisProgrami.Tests;

public class CartItemTests : AppTestBase
{
    /// <summary>
    /// As BarcodeSearchBox_KeyDown does it: the product by barcode, its price rounded when the
    /// settings say so, a cart line.
    /// </summary>
    [Fact]
    public async Task SaleByBarcode_PutsTheProductInTheCartAtTheRoundedPrice()
    {
        await AddProductAsync("869123", salePriceTL: 47.30m);
        // 47.30 to step 5: it is 2.30 above 45 and 2.70 below 50, so it rounds to 45.
        await Get<ISettingsService>().UpdateRoundingSettingsAsync(true, 5);

        var product = await Get<IProductService>().GetProductByBarcodeAsync("869123");
        var (useRounding, roundingType) = await Get<ISettingsService>().GetRoundingSettingsAsync();
        var item = new CartItem { Product = product, Quantity = 1, UnitPrice = product.SalePriceTL };
        item.SetRoundingSettings(useRounding, roundingType);

        // KDV is contained in the price: 45 − 45 / 1.20 = 45 − 37.5 = 7.5, and the total with tax
        // stays 45.
        Assert.Equal(45m, item.UnitPrice);
        Assert.Equal(7.5m, item.TotalTax);
        Assert.Equal(45m, item.TotalPriceWithTax);
    }

    /// <summary>
    /// 47.50 lies exactly halfway between 45 and 50 and goes up to 50; 121.20 with step 10 goes to
    /// 120; 40 is already on a step.
    /// </summary>
    [Theory]
    [InlineData(47.50, 5, 50)]
    [InlineData(121.20, 10, 120)]
    [InlineData(40, 5, 40)]
    public void RoundToStep_GoesToTheNearestStepWithHalvesUp(decimal price, int step, decimal expected)
    {
        Assert.Equal(expected, CartItem.RoundToStep(price, step));
    }

    [Fact]
    public void SetRoundingSettings_LeavesThePriceWhenRoundingIsOff()
    {
        var item = new CartItem { Product = new Product { KdvRate = 20 }, Quantity = 1, UnitPrice = 47.30m };
        item.SetRoundingSettings(false, 5);
        Assert.Equal(47.30m, item.UnitPrice);
    }

    /// <summary>
    /// The +/- buttons change Quantity in place; the grid learns of the new totals only from
    /// the item.
    /// </summary>
    [Fact]
    public void CartEditing_QuantityAndPriceChangesTellTheGridOfNewTotals()
    {
        var item = new CartItem { Product = new Product { KdvRate = 10 }, Quantity = 1, UnitPrice = 110m };
        var changed = new List<string>();
        ((INotifyPropertyChanged)item).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        item.Quantity++;
        item.UnitPrice = 55m;

        Assert.Contains(nameof(CartItem.Quantity), changed);
        Assert.Contains(nameof(CartItem.UnitPrice), changed);
        // Each of the two changes raises the total and tax once, so each name appears twice.
        Assert.Equal(2, changed.Count(n => n == nameof(CartItem.TotalPriceWithTax)));
        Assert.Equal(2, changed.Count(n => n == nameof(CartItem.TotalTax)));
        // 2 × 55 = 110; at 10% contained KDV, 110 − 110 / 1.10 = 10.
        Assert.Equal(110m, item.TotalPrice);
        Assert.Equal(10m, item.TotalTax);
    }

    [Fact]
    public void OrderItem_TaxIsTheKdvContainedInItsTotal()
    {
        var item = new OrderItem { Product = new Product { KdvRate = 18 }, Quantity = 2, UnitPrice = 59m };
        // 2 × 59 = 118, and 118 − 118 / 1.18 = 18.
        Assert.Equal(118m, item.TotalPrice);
        Assert.Equal(18m, item.Tax);
    }
}
