/*
 * Amend request type and its validator. The validator runs the shared order checks, then adds
 * order-identity and field-grouping rules. On success it may clear ClientOrderId from the request
 * it was given.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters;

public class OrderAmend : OrderAction<OrderAmendParameters>
{
}

public class OrderAmendParameters : OrderActionParameters
{
    [JsonPropertyName("orderId")]
    public string? OrderId { get; set; }
}

internal class OrderAmendValidator : OrderActionValidator<OrderAmendParameters>
{
    private readonly ILogger<OrderAmendValidator> _log;

    /// <summary>
    /// Without a factory, warnings go to NullLogger and are discarded.
    /// </summary>
    public OrderAmendValidator(ILoggerFactory loggerFactory = null)
    {
        _log = loggerFactory is null ? NullLogger<OrderAmendValidator>.Instance : loggerFactory.CreateLogger<OrderAmendValidator>();
    }

    /// <summary>
    /// Chosen when the variable is typed as OrderAmendValidator and the argument is an OrderAmend.
    /// Through the IValidator interface, only the base checks run.
    /// </summary>
    public new (bool isValid, string message) Validate(OrderAmend t)
    {
        var (isValid, message) = base.Validate(t);
        if (!isValid)
        {
            return (isValid, message);
        }
        
        if (t.Order.ClientOrderId == null && t.Order.OrderId == null)
        {
            return (false, "OrderId or ClientOrderID is required");
        }
        
        // Present but blank ids are rejected, so an id of " " cannot satisfy the either-id rule.
        if (t.Order.ClientOrderId != null && string.IsNullOrWhiteSpace(t.Order.ClientOrderId))
        {
            return (false, "ClientOrderID must not be empty string");
        }

        if (t.Order.OrderId != null && string.IsNullOrWhiteSpace(t.Order.OrderId))
        {
            return (false, "OrderId must not be empty string");
        }

        // OrderId wins when both ids are sent.
        if (t.Order.ClientOrderId != null && t.Order.OrderId != null)
        {
            _log.LogWarning($"Removing ClientOrderId {t.Order.ClientOrderId} in favor of OrderId {t.Order.OrderId}");
            t.Order.ClientOrderId = null;
        }

        // Counts how many of the four algo fields are set. Sending only OrderType and Condition
        // gives 2 and fails; 0 or 4 passes.
        var algoValues = 0;
        algoValues += t.Order.OrderType != null ? 1 : 0;
        algoValues += t.Order.Condition != null ? 1 : 0;
        algoValues += t.Order.WorkBrkSpecStrategy != null ? 1 : 0;
        algoValues += t.Order.WorkBrkSpecATDL != null ? 1 : 0;

        if (algoValues is > 0 and < 4)
        {
            return (false, "OrderType, Condition, WorkBrkSpecStrategy and WorkBrkSpecATDL must be set together");
        }

        // The count rule ensures OrderType is set whenever Condition is. Non-_ATDL amends must
        // clear the strategy fields with empty strings rather than null.
        if (t.Order.Condition != null && !t.Order.OrderType!.EndsWith("_ATDL"))
        {
            if (t.Order.WorkBrkSpecStrategy != "")
            {
                return (false, "WorkBrkSpecStrategy must be empty string");
            }

            if (t.Order.WorkBrkSpecATDL != "")
            {
                return (false, "WorkBrkSpecATDL must be empty string");
            }
        }

        return (true, string.Empty);
    }
}
