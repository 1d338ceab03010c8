/*
 * Prints a product label and a fixed test label on a Windows printer through System.Drawing's
 * PrintDocument, with a CODE_128 barcode image from ZXing. Both public methods follow the same
 * path: they read the printer settings tuple from the settings service and check that a printer is
 * named, installed and valid. They then set a zero-margin custom page size from the paperSize
 * text, attach a PrintPage handler that draws the barcode and the text lines, and call Print. The
 * handler reads the same settings tuple the method fetched, so the page size and the drawing
 * layout are both chosen by the same paperSize string. Every failure is logged through the log
 * service and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Printing;
using ZXing.Windows.Compatibility;
using ZXing;
using ZXing.Common;
using System.Linq;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// Holds no print state of its own besides the two injected services; each call builds its own
    /// PrintDocument, so separate calls share nothing but those services.
    /// </summary>
    public class PrintService : IPrintService
    {
        private readonly ISettingsService _settingsService;
        private readonly ILogService _logService;

        public PrintService(ISettingsService settingsService, ILogService logService)
        {
            _settingsService = settingsService;
            _logService = logService;
        }

        /// <summary>
        /// Prints one label for the given product. The only await is the settings read. Validation,
        /// page setup and the blocking Print call then run on the caller's context, so the returned
        /// task completes only after Print has returned or thrown. The barcode, productName, price
        /// and brand arguments are read only inside the PrintPage handler.
        /// </summary>
        public async Task PrintBarcodeAsync(string barcode, string productName, decimal price, string brand)
        {
            try
            {
                // Ayarları al
                (string printerName, string barcodeType, int barcodeHeight, string paperSize, bool showBrand, bool showName, bool showPrice, string defaultCurrency) settings = await _settingsService.GetPrinterSettingsAsync();
                // A new PrintDocument starts out on the system default printer; it moves to the
                // stored printer only when PrinterName is assigned below.
                var printDoc = new PrintDocument();

                // Yazıcı kontrolü
                if (string.IsNullOrEmpty(settings.printerName))
                {
                    // A missing printer name is logged as a warning and thrown as a plain
                    // Exception. The outer catch then logs it a second time as an error before
                    // rethrowing.
                    _logService.LogWarning("Yazıcı seçilmemiş. Lütfen ayarlardan yazıcı seçin.");
                    throw new Exception("Yazıcı seçilmemiş. Lütfen ayarlardan yazıcı seçin.");
                }

                // Yazıcının sistemde kurulu olup olmadığını kontrol et
                var installedPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                // Logs every installed printer name on each call, so the log shows the exact names
                // that the stored value is compared with in the next check.
                _logService.LogInformation("Sistemde bulunan yazıcılar: " + string.Join(", ", installedPrinters));

                // List.Contains uses exact, case-sensitive string equality, so a stored name that
                // differs from the installed name only in case or spacing fails here.
                if (!installedPrinters.Contains(settings.printerName))
                {
                    _logService.LogError($"Seçili yazıcı ({settings.printerName}) sistemde bulunamadı. Yazıcı listesi: " + string.Join(", ", installedPrinters));
                    throw new Exception($"Seçili yazıcı ({settings.printerName}) sistemde bulunamadı. Lütfen ayarlardan yazıcıyı güncelleyin.");
                }

                // Yazıcı ayarlarını kontrol et ve doğru yazıcıyı seç
                printDoc.PrinterSettings.PrinterName = settings.printerName;
                
                _logService.LogInformation("Ayarlardan alınan yazıcı adı: " + settings.printerName);
                _logService.LogInformation("Ayarlardan alınan kağıt boyutu: " + settings.paperSize);

                // IsValid is read after PrinterName is assigned, so it reports on the stored
                // printer rather than on the default one.
                if (!printDoc.PrinterSettings.IsValid)
                {
                    _logService.LogError($"Yazıcı ayarları geçerli değil. Yazıcı: {printDoc.PrinterSettings.PrinterName}");
                    throw new Exception($"Yazıcı ayarları geçerli değil. Yazıcı: {printDoc.PrinterSettings.PrinterName}");
                }

                // Kağıt boyutunu ayarla
                if (!string.IsNullOrEmpty(settings.paperSize))
                {
                    // Any failure while building the page settings is caught below and rethrown as
                    // a new Exception.
                    try
                    {
                        _logService.LogInformation("Kağıt boyutu ayarlanıyor: " + settings.paperSize);
                        
                        // Termal etiket için sabit kağıt boyutları
                        int width = 302; // Varsayılan 80mm genişlik (302 pixel)
                        // Width and height are in hundredths of an inch, the unit PaperSize uses.
                        // The 500 height stays in effect for every size except 80mm, whose label is
                        // 43mm high.
                        int height = 500;
                        
                        // Belirtilen kağıt boyutuna göre genişliği ayarla
                        switch (settings.paperSize)
                        {
                            // The 57mm, 58mm, 70mm, 76mm, 82mm and 110mm cases change only the
                            // width, so height stays 500. For example, 57mm gives a 215x500 custom
                            // page and 110mm gives 415x500.
                            case "57mm":
                                width = 215;
                                _logService.LogInformation("57mm kağıt boyutu seçildi, genişlik: 215 pixel");
                                break;
                            case "58mm":
                                width = 220;
                                _logService.LogInformation("58mm kağıt boyutu seçildi, genişlik: 220 pixel");
                                break;
                            case "70mm":
                                width = 264;
                                _logService.LogInformation("70mm kağıt boyutu seçildi, genişlik: 264 pixel");
                                break;
                            case "76mm":
                                width = 286;
                                _logService.LogInformation("76mm kağıt boyutu seçildi, genişlik: 286 pixel");
                                break;
                            // Both branches of the printer-name check below set the same 302x172
                            // size, so on 80mm paper every printer gets the 43mm label height and
                            // only the log text differs.
                            case "80mm":
                                _logService.LogInformation($"80mm kağıt boyutu seçildi, yazıcı: {settings.printerName}");
                                
                                // Epson TM-20II gibi yazıcılar için özel etiket boyutu ayarla (80x43mm)
                                if (settings.printerName.Contains("TM-20II"))
                                {
                                    width = 302;  // 80mm genişlik (302 pixel)
                                    height = 172; // 43mm yükseklik (172 pixel)
                                    _logService.LogInformation("Epson TM-20II için özel etiket boyutları ayarlandı: 80x43mm (302x172 pixel)");
                                }
                                else
                                {
                                    // Genel termal etiket yazıcıları için
                                    width = 302;  // Standart etiket 80mm genişlik (302 pixel)
                                    height = 172; // 43mm yükseklik
                                    _logService.LogInformation("Standart 80mm kağıt boyutu ayarlandı, genişlik: 302 pixel");
                                }
                                break;
                            case "82mm":
                                width = 310;
                                _logService.LogInformation("82mm kağıt boyutu seçildi, genişlik: 310 pixel");
                                break;
                            case "110mm":
                                width = 415;
                                _logService.LogInformation("110mm kağıt boyutu seçildi, genişlik: 415 pixel");
                                break;
                            // A value that matches no case, such as "80 mm" with a space, only
                            // logs a warning and keeps the 302x500 defaults. It therefore does not
                            // get the 172 label height that the exact "80mm" text gets.
                            default:
                                _logService.LogWarning($"Bilinmeyen kağıt boyutu: {settings.paperSize}, varsayılan 80mm kullanılıyor");
                                break;
                        }
                        
                        // Kenar boşluklarını sıfırla - termal etiket yazıcıları için önemli
                        printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                        // Portrait orientation keeps the custom width and height assigned next
                        // from being swapped on the page.
                        printDoc.DefaultPageSettings.Landscape = false;
                        
                        _logService.LogInformation($"Kağıt boyutu ayarlanıyor: Genişlik={width}, Yükseklik={height}");
                        
                        // Her durumda özel kağıt boyutu kullan
                        printDoc.DefaultPageSettings.PaperSize = new PaperSize("Custom", width, height);
                        
                        // TM-20II için özel ayarlar
                        if (settings.printerName.Contains("TM-20II") && settings.paperSize == "80mm")
                        {
                            _logService.LogInformation("Epson TM-20II yazıcı için özel ayarlar yapılıyor");
                            printDoc.DefaultPageSettings.PaperSize = new PaperSize("Custom", width, height);
                            _logService.LogInformation("TM-20II için özel kağıt boyutu ayarlandı: width=" + width + ", height=" + height);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the message together with the stack trace, then throws a new
                        // Exception that carries only the message text, so callers do not see the
                        // original exception type.
                        _logService.LogError($"Kağıt boyutu ayarlanırken hata: {ex.Message}, Stack Trace: {ex.StackTrace}");
                        throw new Exception($"Kağıt boyutu ayarlanamadı: {ex.Message}");
                    }
                }
                else
                {
                    // With no paperSize, the document keeps the printer's own default paper, and
                    // its margins and orientation are left untouched as well.
                    _logService.LogWarning("Kağıt boyutu belirtilmemiş, varsayılan boyut kullanılıyor");
                }

                // Kağıt boyutunu kontrol et
                _logService.LogInformation($"Ayarlanan kağıt boyutu: {printDoc.DefaultPageSettings.PaperSize.Width}x{printDoc.DefaultPageSettings.PaperSize.Height}");

                // The handler runs inside printDoc.Print() below. It never sets e.HasMorePages, so
                // exactly one page is printed per call.
                printDoc.PrintPage += (sender, e) =>
                {
                    // Exceptions thrown while drawing are logged here and rethrown. They surface
                    // from Print(), where the outer catch logs them again.
                    try
                    {
                        // Barkod oluştur - Daha geniş ve yüksek kalitede
                        var barcodeWriter = new BarcodeWriter
                        {
                            Format = BarcodeFormat.CODE_128,
                            Options = new EncodingOptions
                            {
                                Width = settings.barcodeHeight * 2, // Genişliği artırıyoruz
                                Height = settings.barcodeHeight,
                                Margin = 0,
                                PureBarcode = true
                            }
                        };
                        // The writer asks for an image twice as wide as the configured height,
                        // with no quiet-zone margin. PureBarcode leaves the digits out of the
                        // image, and they are drawn as text at the bottom instead. With a
                        // barcodeHeight of 40, the request is 80x40. The image is later stretched
                        // to maxWidth when drawn, so the requested width only affects resolution.
                        using var barcodeImage = barcodeWriter.Write(barcode);

                        // Kağıt boyutuna göre barkod yerleşimini optimize et
                        int startX = 10;
                        // Every case sets startX to 10 and caps maxWidth with Math.Min against
                        // 240, so caps above 240 have no effect. The 70mm, 76mm, 82mm, 110mm and
                        // default cases all draw the barcode 240 wide, while 57mm gives 195, 58mm
                        // gives 200 and 80mm gives 227.
                        int maxWidth = 240;
                        
                        switch (settings.paperSize)
                        {
                            case "57mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 195);
                                break;
                            case "58mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 200);
                                break;
                            case "70mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 244);
                                break;
                            case "76mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 266);
                                break;
                            // On 80mm paper the captured settings tuple's barcodeHeight is set to
                            // 80, after the image has already been generated at the stored height.
                            // The drawn height and the text start therefore become fixed. For
                            // example, with a stored 50, the 100x50 image is stretched to 227x80
                            // and the first text line sits at y 100.
                            case "80mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 227);
                                
                                // Barkod yüksekliğini ayarla
                                settings.barcodeHeight = 80;
                                
                                // Epson TM-20II için özel ayarlar
                                var printerSettings = printDoc.PrinterSettings;
                                
                                if (printerSettings.PrinterName.Contains("TM-20II"))
                                {
                                    // Termal etiket yazıcı komutları
                                    List<byte> commands = new List<byte>();
                                    
                                    // ESC/POS komutları TM-20II için
                                    commands.AddRange(new byte[] {
                                        0x1B, 0x28, 0x4C, 0x02, 0x00, 0x30, 0x00
                                    });
                                    
                                    commands.AddRange(new byte[] {
                                        0x1B, 0x28, 0x4C, 0x02, 0x00, 0x33, 0x00
                                    });
                                    
                                    commands.AddRange(new byte[] {
                                        0x1B, 0x28, 0x4C, 0x02, 0x00, 0x32, 0x00
                                    });
                                    
                                    using (MemoryStream memStream = new MemoryStream(commands.ToArray()))
                                    {
                                        printDoc.PrinterSettings.DefaultPageSettings.PrinterSettings = printerSettings;
                                        printDoc.PrinterSettings.DefaultPageSettings.PrinterSettings.DefaultPageSettings.PrinterSettings = printerSettings;
                                    }
                                }
                                break;
                            case "82mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 290);
                                break;
                            case "110mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 395);
                                break;
                            default:
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 282);
                                break;
                        }

                        // Barkodu çiz - Büyütülmüş
                        e.Graphics.DrawImage(barcodeImage, startX, 15, maxWidth, settings.barcodeHeight);

                        // The barcode is drawn from y 15, and text starts 20 below the barcode
                        // height with 10 between lines. With a barcodeHeight of 50 on 57mm paper
                        // and all fields shown, the brand is at 70, the name at 80, the price at
                        // 90 and the barcode number at 100.
                        using (var font = new Font("Arial", 7)) // Yazı boyutunu biraz daha küçük tut
                        {
                            // Ürün bilgilerini alt alta çiz
                            int y = settings.barcodeHeight + 20;
                            
                            if (settings.showBrand)
                            {
                                // An empty or null brand prints the placeholder word instead, so
                                // the brand line is never blank when shown.
                                e.Graphics.DrawString(string.IsNullOrEmpty(brand) ? "Marka" : brand, 
                                    font, Brushes.Black, startX, y);
                                y += 10;
                            }
                            
                            if (settings.showName)
                            {
                                e.Graphics.DrawString(productName, font, Brushes.Black, startX, y);
                                y += 10;
                            }
                            
                            if (settings.showPrice)
                            {
                                // The text "USD" puts a dollar sign in front of the price; any
                                // other currency value, null included, gets a TL suffix. N2 uses
                                // the current culture's separators, so 1234.5 shows as 1,234.50
                                // under en-US and as 1.234,50 under tr-TR.
                                var priceText = settings.defaultCurrency == "USD" 
                                    ? $"${price:N2}" 
                                    : $"{price:N2} TL";
                                e.Graphics.DrawString(priceText, font, Brushes.Black, startX, y);
                                // The barcode number always prints on the line after the last
                                // enabled field, or on the first text line when all three flags
                                // are off.
                                y += 10;
                            }
                            
                            // Barkod numarasını en alta koy
                            e.Graphics.DrawString(barcode, font, Brushes.Black, startX, y);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logService.LogError($"Barkod yazdırılırken hata: {ex.Message}");
                        throw;
                    }
                };

                // Yazdırma kontrolcüsünü ekle
                printDoc.PrintController = new StandardPrintController();
                // With OriginAtMargins false, drawing coordinates start at the corner of the
                // printable area rather than at the margin, so offsets such as startX 10 are
                // measured from there.
                printDoc.OriginAtMargins = false;

                // Print blocks until the PrintPage handler has finished, so the success log below
                // is reached only when nothing was thrown.
                printDoc.Print();
                _logService.LogInformation($"Barkod yazdırıldı: {barcode} - {productName}, Kağıt boyutu: {settings.paperSize}");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Barkod yazdırma hatası: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Prints a sample label with fixed text, so the printer, page and flag settings can be
        /// checked without a product. Its drawing differs from the product label in several ways.
        /// The barcode starts at y 0, and the font is size 8 instead of 7. Lines are 13 apart,
        /// beginning 2 below the barcode height. The 80mm case does not override the barcode
        /// height, and a final line shows the paperSize value.
        /// </summary>
        public async Task PrintTestBarcodeAsync()
        {
            try
            {
                // Ayarları al
                (string printerName, string barcodeType, int barcodeHeight, string paperSize, bool showBrand, bool showName, bool showPrice, string defaultCurrency) settings = await _settingsService.GetPrinterSettingsAsync();
                var printDoc = new PrintDocument();

                // Yazıcı kontrolü
                if (string.IsNullOrEmpty(settings.printerName))
                {
                    // Unlike the product label, these validation failures are not logged before
                    // the throw; the outer catch logs each of them once.
                    throw new Exception("Yazıcı seçilmemiş. Lütfen ayarlardan yazıcı seçin.");
                }

                // Yazıcının sistemde kurulu olup olmadığını kontrol et
                var installedPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                if (!installedPrinters.Contains(settings.printerName))
                {
                    throw new Exception($"Seçili yazıcı ({settings.printerName}) sistemde bulunamadı. Lütfen ayarlardan yazıcıyı güncelleyin.");
                }

                // Yazıcı ayarlarını kontrol et ve doğru yazıcıyı seç
                printDoc.PrinterSettings.PrinterName = settings.printerName;
                
                if (!printDoc.PrinterSettings.IsValid)
                {
                    throw new Exception($"Yazıcı ayarları geçerli değil. Yazıcı: {printDoc.PrinterSettings.PrinterName}");
                }

                // Test için PrintDocument ayarları
                printDoc.PrintController = new StandardPrintController();
                // Here the controller and origin are set before the page size rather than after
                // the handler, but in both methods they are in place before Print is called.
                printDoc.OriginAtMargins = false;

                // Kağıt boyutunu ayarla
                if (!string.IsNullOrEmpty(settings.paperSize))
                {
                    try
                    {
                        // Termal etiketler için genişlik değeri
                        int width = 302; // Varsayılan 80mm genişlik (302 pixel)
                        // The page size rules match the product label, except that an unlisted
                        // paperSize keeps 302x500 silently, with no warning, and that on 80mm paper
                        // only the TM-20II gets the 43mm label height.
                        int height = 500;
                        
                        switch (settings.paperSize)
                        {
                            case "57mm":
                                width = 215;
                                break;
                            case "58mm":
                                width = 220;
                                break;
                            case "70mm":
                                width = 264;
                                break;
                            case "76mm":
                                width = 286;
                                break;
                            case "80mm":
                                // Epson TM-20II gibi yazıcılar için özel etiket boyutu (80x43mm)
                                if (settings.printerName.Contains("TM-20II"))
                                {
                                    width = 302;  // 80mm genişlik (302 pixel)
                                    height = 172; // 43mm yükseklik (172 pixel)
                                }
                                else
                                {
                                    width = 302;  // Standart etiket 80mm genişlik (302 pixel)
                                }
                                break;
                            case "82mm":
                                width = 310;
                                break;
                            case "110mm":
                                width = 415;
                                break;
                        }
                        
                        // Kenar boşluklarını sıfırla
                        printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                        printDoc.DefaultPageSettings.Landscape = false;
                        
                        // Her durumda özel kağıt boyutu kullan
                        printDoc.DefaultPageSettings.PaperSize = new PaperSize("Custom", width, height);
                        
                        // TM-20II için özel ayarlar
                        if (settings.printerName.Contains("TM-20II") && settings.paperSize == "80mm")
                        {
                            printDoc.DefaultPageSettings.PaperSize = new PaperSize("Custom", width, height);
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the product label, the error is logged and replaced by a new
                        // Exception that carries only the message.
                        _logService.LogError($"Test barkodu için kağıt boyutu ayarlanırken hata: {ex.Message}");
                        throw new Exception($"Test barkodu için kağıt boyutu ayarlanamadı: {ex.Message}");
                    }
                }

                // Every text drawn is a fixed sample value. Only the visibility flags, the
                // currency, the barcode height and paperSize come from the settings.
                printDoc.PrintPage += (sender, e) =>
                {
                    try
                    {
                        // Test barkodu için sabit bir değer
                        string testBarcode = "TEST123456789";

                        // Barkod oluştur
                        var barcodeWriter = new BarcodeWriter
                        {
                            Format = BarcodeFormat.CODE_128,
                            Options = new EncodingOptions
                            {
                                Width = settings.barcodeHeight * 2, // Genişliği artırıyoruz
                                Height = settings.barcodeHeight,
                                Margin = 0,
                                PureBarcode = true
                            }
                        };
                        using var barcodeImage = barcodeWriter.Write(testBarcode);

                        // Kağıt boyutuna göre barkod yerleşimini optimize et
                        int startX = 0;
                        // startX begins at 0, but every case, default included, sets it to 10. As
                        // in the product label, the Math.Min cap of 240 wins for every wider case,
                        // so 80mm draws 240 wide here, while the product label draws it 227 wide.
                        int maxWidth = 240;
                        
                        switch (settings.paperSize)
                        {
                            case "57mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 195);
                                break;
                            case "58mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 200);
                                break;
                            case "70mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 244);
                                break;
                            case "76mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 266);
                                break;
                            case "80mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 282);
                                break;
                            case "82mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 290);
                                break;
                            case "110mm":
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 395);
                                break;
                            default:
                                startX = 10;
                                maxWidth = Math.Min(maxWidth, 282);
                                break;
                        }

                        // Barkodu çiz
                        e.Graphics.DrawImage(barcodeImage, startX, 0, maxWidth, settings.barcodeHeight);

                        // With a barcodeHeight of 50 and all flags on, the barcode spans y 0 to
                        // 50. The brand is at 52, the name at 65, the price at 78, the test number
                        // at 91 and the paper-size line at 104.
                        using (var font = new Font("Arial", 8))
                        {
                            // Ürün bilgilerini alt alta çiz
                            int y = settings.barcodeHeight + 2;
                            
                            if (settings.showBrand)
                            {
                                e.Graphics.DrawString("Test Marka", font, Brushes.Black, startX, y);
                                y += 13;
                            }
                            
                            if (settings.showName)
                            {
                                e.Graphics.DrawString("Test Ürün", font, Brushes.Black, startX, y);
                                y += 13;
                            }
                            
                            if (settings.showPrice)
                            {
                                // The price is a fixed string, so unlike the product label it is
                                // not formatted by the current culture.
                                var priceText = settings.defaultCurrency == "USD" 
                                    ? "$99.99" 
                                    : "99.99 TL";
                                e.Graphics.DrawString(priceText, font, Brushes.Black, startX, y);
                                y += 13;
                            }
                            
                            // Barkod numarasını yaz
                            e.Graphics.DrawString(testBarcode, font, Brushes.Black, startX, y);

                            // Bir sonraki satıra kağıt boyutunu yaz
                            y += 13;
                            e.Graphics.DrawString("Kağıt Boyutu: " + settings.paperSize, font, Brushes.Black, startX, y);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logService.LogError($"Test barkod yazdırılırken hata: {ex.Message}");
                        throw;
                    }
                };

                // Print runs the handler synchronously; a drawing error is logged in the handler
                // and again by the outer catch before reaching the caller.
                printDoc.Print();
                _logService.LogInformation("Test barkodu başarıyla yazdırıldı.");
            }
            catch (Exception ex)
            {
                _logService.LogError($"Test barkod yazdırma hatası: {ex.Message}");
                throw;
            }
        }
    }
}
