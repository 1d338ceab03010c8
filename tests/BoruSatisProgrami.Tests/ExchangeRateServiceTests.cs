/*
 * Tests the exchange-rate service against a local HttpListener whose address reaches the service
 * through the ServerVariable environment variable. Each test calls ServiceWithServer, which picks
 * a free port and sets the variable; if given a document, it serves that document for every
 * request and records each path. With no document nothing listens, so every rate source fails. The
 * tests cover the central bank rate, the last saved rate as fallback, the backup API and manual
 * mode.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BoruSatisProgrami.Services;
using Xunit;

namespace BoruSatisProgrami.Tests;

/// <summary>
/// The rate sources are pointed at a server on 127.0.0.1 that each test starts (or leaves down).
/// </summary>
public class ExchangeRateServiceTests : AppTestBase
{
    /// <summary>
    /// Central bank shaped XML; the service should take the USD ForexSelling value (42.0632), not
    /// the buying rate or the EUR entry.
    /// </summary>
    private const string TcmbDocument = """
        <?xml version="1.0" encoding="UTF-8"?>
        <Tarih_Date Tarih="11.12.2026" Date="12/11/2026">
          <Currency CrossOrder="0" Kod="USD" CurrencyCode="USD">
            <Unit>1</Unit><Isim>ABD DOLARI</Isim><ForexBuying>41.9876</ForexBuying><ForexSelling>42.0632</ForexSelling>
          </Currency>
          <Currency CrossOrder="9" Kod="EUR" CurrencyCode="EUR">
            <Unit>1</Unit><Isim>EURO</Isim><ForexBuying>48.1</ForexBuying><ForexSelling>48.2</ForexSelling>
          </Currency>
        </Tarih_Date>
        """;

    /// <summary>
    /// Filled from the listener task and read by the test thread, so writes are made under a lock.
    /// </summary>
    private readonly List<string> _requests = new();
    private HttpListener _listener;

    private static int FreePort()
    {
        // Port 0 lets the system choose an unused port, which is then released for HttpListener to
        // use.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// Points the service at 127.0.0.1; with a document, serves it for every request.
    /// </summary>
    private IExchangeRateService ServiceWithServer(string document)
    {
        // HttpListener requires the prefix to end with a slash.
        var prefix = $"http://127.0.0.1:{FreePort()}/";
        Environment.SetEnvironmentVariable(ExchangeRateService.ServerVariable, prefix);
        if (document != null)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // Runs in the background until Dispose closes the listener; each request gets the same
            // document, whatever its path.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    lock (_requests) _requests.Add(context.Request.Url.AbsolutePath);
                    var body = Encoding.UTF8.GetBytes(document);
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }
        // Constructed directly rather than from the container, so the service is created only
        // after the variable is set.
        return new ExchangeRateService(Get<ISettingsService>(), Get<ILogService>());
    }

    [Fact]
    public async Task CurrentRate_IsTcmbUsdSellingRateAndIsStored()
    {
        var service = ServiceWithServer(TcmbDocument);

        var result = await service.GetCurrentExchangeRateAsync();

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal((42.0632m, "TCMB"), (result.Rate, result.Source));
        // The current rate comes from one request to today's file.
        Assert.Equal(new[] { "/kurlar/today.xml" }, _requests);
        Assert.Equal(42.0632m, await Get<ISettingsService>().GetExchangeRateAsync());
        Assert.Equal(42.0632m, await service.GetRateAsync("2026-12-11"));
        // The date 2026-12-11 maps to folder 202612 and file 11122026.xml, that is
        // yyyyMM/ddMMyyyy.
        Assert.Equal("/kurlar/202612/11122026.xml", _requests.Last());
    }

    [Fact]
    public async Task WithSourcesDownAndNoApiKey_TheLastSavedRateComesBack()
    {
        var service = ServiceWithServer(null);
        Assert.False((await service.GetCurrentExchangeRateAsync()).IsSuccess);
        // With every source down, GetCurrentExchangeRateAsync reports failure but
        // GetCurrentRateAsync throws.
        await Assert.ThrowsAnyAsync<Exception>(() => service.GetCurrentRateAsync());

        // Once a rate is stored, it becomes the fallback, with its own source label.
        await service.UpdateRateAsync(41.5m);
        var result = await service.GetCurrentExchangeRateAsync();

        Assert.True(result.IsSuccess);
        Assert.Equal((41.5m, "Son kaydedilen kur"), (result.Rate, result.Source));
        Assert.False((await service.GetExchangeRateFromBackupAPIAsync()).IsSuccess);
    }

    [Fact]
    public async Task BackupApi_ReadsTheUsdTryRateWithTheStoredKey()
    {
        var service = ServiceWithServer("""{"data":{"TRY":42.1}}""");
        // The backup API needs a stored key; the earlier test without one shows it failing.
        await Get<ISettingsService>().UpdateFreeCurrencyApiKeyAsync("anahtar");

        var result = await service.GetExchangeRateFromBackupAPIAsync();

        Assert.Equal((true, 42.1m, "FreeCurrency API"), (result.IsSuccess, result.Rate, result.Source));
        Assert.Equal("/v1/latest", Assert.Single(_requests));
    }

    [Fact]
    public async Task ManualMode_ReturnsTheManualRateWithoutARequest()
    {
        var service = ServiceWithServer(TcmbDocument);
        await Get<ISettingsService>().UpdateUseManualExchangeRateAsync(true);
        await service.SaveManualExchangeRateAsync(40.25m);

        var result = await service.GetCurrentExchangeRateAsync();

        Assert.Equal((true, 40.25m, "Manuel"), (result.IsSuccess, result.Rate, result.Source));
        Assert.Equal(40.25m, await service.GetCurrentRateAsync());
        // An empty request list shows that manual mode never contacted the server.
        Assert.Empty(_requests);
    }

    public override void Dispose()
    {
        // Closed before the base cleanup so the serving loop stops.
        _listener?.Close();
        base.Dispose();
    }
}
