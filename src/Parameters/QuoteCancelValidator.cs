/*
 * Accepts a quote cancel only when both RequestId and ClientRequestId are non-null; missing either
 * returns one message naming both.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    internal class QuoteCancelValidator : IValidator<QuotesCancelParameters>
    {
        public (bool, string) Validate(QuotesCancelParameters t)
        {
            if (t.RequestId == null ||
                t.ClientRequestId == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [RequestId, ClientRequestId]");
            }

            return (true, string.Empty);
        }
    }
}
