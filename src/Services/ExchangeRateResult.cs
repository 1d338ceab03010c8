namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// The outcome of a rate lookup: a rate and where it came from, or an error message.
    /// </summary>
    public class ExchangeRateResult
    {
        public bool IsSuccess { get; set; }
        public decimal Rate { get; set; }
        public string Source { get; set; }
        public string ErrorMessage { get; set; }

        public static ExchangeRateResult Success(decimal rate, string source) =>
            new ExchangeRateResult { IsSuccess = true, Rate = rate, Source = source };

        public static ExchangeRateResult Failure(string errorMessage) =>
            new ExchangeRateResult { IsSuccess = false, ErrorMessage = errorMessage };
    }
}
