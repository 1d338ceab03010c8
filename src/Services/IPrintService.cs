/*
 * Declares barcode label printing, plus a test print that needs no product data.
 */
using System.Threading.Tasks;

namespace BoruSatisProgrami.Services
{
    public interface IPrintService
    {
        Task PrintBarcodeAsync(string barcode, string productName, decimal price, string brand);
        Task PrintTestBarcodeAsync();
    }
}
