/*
 * Lists the four payment kinds a sale can record.
 */
namespace BoruSatisProgrami.Models
{
    public enum PaymentMethod
    {
        Cash,
        CreditCard,
        BankTransfer,
        Credit
    }
}
