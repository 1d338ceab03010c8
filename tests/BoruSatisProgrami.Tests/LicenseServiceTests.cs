/*
 * Checks the trial allowance of the license service on a fresh database. Each product added uses
 * up one registration, and deleting it does not give it back. Once the allowance is used up, the
 * license stays invalid even after a key that fails validation has been saved.
 */
using BoruSatisProgrami.Services;
using Xunit;

namespace BoruSatisProgrami.Tests;

public class LicenseServiceTests : AppTestBase
{
    [Fact]
    public async Task NewDatabase_IsInTrialWithTheWholeAllowance()
    {
        var license = Get<ILicenseService>();
        // A new database starts in the trial with the full allowance left and no stored key.
        Assert.Equal((true, LicenseService.TrialProductLimit), await license.GetTrialStatusAsync());
        Assert.True(await license.IsLicenseValidAsync());
        Assert.False(await license.HasLicenseKeyAsync());
    }

    [Fact]
    public async Task EachProductTakesARegistration_AndDeletingGivesNoneBack()
    {
        var license = Get<ILicenseService>();
        var product = await AddProductAsync("T1");
        await AddProductAsync("T2");
        await Get<IProductService>().DeleteProductAsync(product.Id);

        // Two additions cost two registrations; the deletion gives none back.
        Assert.Equal((true, LicenseService.TrialProductLimit - 2), await license.GetTrialStatusAsync());
    }

    [Fact]
    public async Task TrialUsedUp_WithAStoredKeyThatDoesNotValidate_IsNotValid()
    {
        var license = Get<ILicenseService>();
        // Using up exactly the whole allowance leaves (false, 0), and the license becomes invalid.
        for (int i = 0; i < LicenseService.TrialProductLimit; i++)
        {
            await AddProductAsync($"P{i}");
        }
        Assert.Equal((false, 0), await license.GetTrialStatusAsync());
        Assert.False(await license.IsLicenseValidAsync());

        Assert.False(await license.ValidateLicenseKeyAsync("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2"));
        // A key that fails validation is still stored and can be read back, but it does not make
        // the license valid.
        await license.SaveLicenseKeyAsync("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2");
        Assert.Equal("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2", await license.GetLicenseKeyAsync());
        Assert.False(await license.IsLicenseValidAsync());
    }
}
