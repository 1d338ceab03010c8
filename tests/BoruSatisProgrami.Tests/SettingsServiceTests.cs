/*
 * Tests the settings service as resolved from the test base's container. It checks three things:
 * the values each getter returns before anything is written, that written values are read back by
 * a second service provider, and that the eight-value printer settings tuple keeps its order
 * whether it is updated whole or one field at a time.
 */
using BoruSatisProgrami.Services;
using Xunit;

namespace BoruSatisProgrami.Tests;

public class SettingsServiceTests : AppTestBase
{
    [Fact]
    public async Task Defaults_KeepEveryReaderWorking()
    {
        var settings = Get<ISettingsService>();

        // With nothing written, each getter still returns a usable value, such as a rate of 1 and
        // the minimum date for the last update.
        Assert.Equal(1m, await settings.GetExchangeRateAsync());
        Assert.False(await settings.GetUseManualExchangeRateAsync());
        Assert.Equal(DateTime.MinValue, await settings.GetLastExchangeRateUpdateAsync());
        Assert.False((await settings.GetRoundingSettingsAsync()).UseRounding);
        Assert.Equal((false, string.Empty), await settings.GetBackupSettingsAsync());
        Assert.Equal(string.Empty, (await settings.GetPrinterSettingsAsync()).PaperSize);
        Assert.Equal((true, true), await settings.GetSettingsAsync());
    }

    [Fact]
    public async Task ValuesWritten_AreReadBackAfterARestart()
    {
        var settings = Get<ISettingsService>();
        await settings.UpdateExchangeRateAsync(34.5678m);
        await settings.UpdateUseManualExchangeRateAsync(true);
        await settings.UpdateRoundingSettingsAsync(true, 10);
        await settings.UpdateBackupPathAsync(@"D:\Yedek");
        await settings.UpdateUseAutoBackupAsync(true);
        await settings.UpdateFreeCurrencyApiKeyAsync("anahtar");
        await settings.UpdateQuickSaleSettingsAsync(false, true);

        // Building a second provider models a restart, so these asserts pass only if the writes
        // were stored rather than held by the first service instance.
        using var restarted = BuildServices();
        var reread = (ISettingsService)restarted.GetService(typeof(ISettingsService));
        Assert.Equal(34.5678m, await reread.GetExchangeRateAsync());
        // Writing the rate also records when it was updated, so only the date is compared and the
        // time of day does not matter.
        Assert.Equal(DateTime.Today, (await reread.GetLastExchangeRateUpdateAsync()).Date);
        Assert.True(await reread.GetUseManualExchangeRateAsync());
        Assert.Equal((true, 10), await reread.GetRoundingSettingsAsync());
        Assert.Equal((true, @"D:\Yedek"), await reread.GetBackupSettingsAsync());
        Assert.Equal("anahtar", await reread.GetFreeCurrencyApiKeyAsync());
        // The quick-sale pair written as (false, true) comes back from GetSettingsAsync in the
        // same order.
        Assert.Equal((false, true), await reread.GetSettingsAsync());
    }

    [Fact]
    public async Task PrinterSettings_RoundTripAllEightValuesInOrder()
    {
        var settings = Get<ISettingsService>();
        var written = ("Etiket", "CODE128", 70, "80mm", false, true, false, "USD");

        await settings.UpdatePrinterSettingsAsync(written);
        Assert.Equal(written, await settings.GetPrinterSettingsAsync());

        // Each single-field update must change only its own slot. Here that is the paper size in
        // fourth place and the show-price flag in seventh, while the other six values stay as
        // written.
        await settings.UpdatePaperSizeAsync("58mm");
        await settings.UpdateShowPriceAsync(true);
        Assert.Equal(("Etiket", "CODE128", 70, "58mm", false, true, true, "USD"), await settings.GetPrinterSettingsAsync());
    }
}
