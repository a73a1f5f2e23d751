/*
 * Cancel request that names an order by OrderId or ClientOrderId. Its validator needs at least one
 * id and keeps only OrderId when both arrive.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters;

public class OrderCancel
{
    [JsonPropertyName("clientOrderId")]
    public string? ClientOrderId { get; set; }

    [JsonPropertyName("orderId")]
    public string? OrderId { get; set; }

    /// <summary>
    /// Renders the object as JSON, using the property names above.
    /// </summary>
    public override string ToString()
    {
        return JsonSerializer.Serialize(this);
    }
}

internal class OrderCancelValidator : IValidator<OrderCancel>
{
    private readonly ILogger<OrderCancelValidator> _log;

    public OrderCancelValidator(ILoggerFactory loggerFactory = null)
    {
        _log = loggerFactory is null ? NullLogger<OrderCancelValidator>.Instance : loggerFactory.CreateLogger<OrderCancelValidator>();
    }

    public (bool isValid, string message) Validate(OrderCancel t)
    {
        if (t.ClientOrderId == null && t.OrderId == null)
        {
            return (false, "OrderId or ClientOrderID is required");
        }

        // Mutates the request, and the warning records the discarded id. Unlike amend, blank ids
        // are not rejected.
        if (t.ClientOrderId != null && t.OrderId != null)
        {
            _log.LogWarning($"Removing ClientOrderId {t.ClientOrderId} in favor of OrderId {t.OrderId}");
            t.ClientOrderId = null;
        }

        return (true, string.Empty);
    }
}
