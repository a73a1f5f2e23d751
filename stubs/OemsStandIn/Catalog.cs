// Stand-in for the reference and side services: products, algo definitions, quotes, borrow,
// compliance and trading capabilities, read from the data file or held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace OemsStandIn
{
    public class Catalog
    {
        private readonly JsonObject _data;
        private readonly List<JsonObject> _quotes = new();
        private readonly List<JsonObject> _borrowOrders = new();
        private readonly List<JsonObject> _violations;
        private int _lastId;

        public Catalog(Hub hub, JsonObject data)
        {
            _data = data;
            _violations = Rows("complianceViolations").Select(x => x.DeepClone().AsObject()).ToList();

            hub.Handle("product", "generic-search", (p, changes) =>
            {
                var term = (string)p["searchTerm"] ?? "";
                var limit = (int?)p["limit"] ?? 0;
                var found = Rows("products").Where(x => Contains(x["symbol"], term) || Contains(x["name"], term));
                return new JsonObject { ["products"] = new JsonArray((limit > 0 ? found.Take(limit) : found).Select(x => x.DeepClone()).ToArray()) };
            });
            hub.Handle("product", "get-market-properties", (p, changes) =>
                Product(x => (string)x["taldetoCode"] == (string)p["taldetoCode"], p["taldetoCode"])["marketProperties"]);
            hub.Handle("product", "get-product-details", (p, changes) =>
                Product(x => (string)x["symbol"] == (string)p["symbol"]
                             && (p["symbolType"] == null || string.Equals((string)x["symbolType"], (string)p["symbolType"], StringComparison.OrdinalIgnoreCase)), p["symbol"]));

            hub.Handle("algo", "get-algo-strategies", (p, changes) =>
                new JsonObject { ["broker"] = p["broker"]?.DeepClone(), ["strategies"] = new JsonArray(Broker(p).Select(x => (JsonNode)x.Key).ToArray()) });
            hub.Handle("algo", "get-algo-details", (p, changes) =>
            {
                var fields = Broker(p)[(string)p["algoStrategy"] ?? ""]?.AsArray() ?? throw new Refusal(404, $"Unknown algo strategy '{p["algoStrategy"]}'");
                var field = p["algoField"]?.ToString();
                var selected = fields.Where(x => field == null || (string)x!["name"] == field).ToList();
                if (selected.Count == 0)
                    throw new Refusal(404, $"Unknown algo field '{field}'");
                return new JsonObject { ["algoStrategy"] = p["algoStrategy"]!.DeepClone(), ["fields"] = new JsonArray(selected.Select(x => x!.DeepClone()).ToArray()) };
            });

            hub.Handle("quotes", "request", (p, changes) =>
            {
                var quote = Refusal.Required(p, "quote").DeepClone().AsObject();
                quote["requestId"] = NextId("R");
                quote["state"] = "REQUESTED";
                _quotes.Add(quote);
                changes.Add(("quotes", quote));
                return new JsonObject { ["requestId"] = quote["requestId"]!.DeepClone(), ["clientRequestId"] = quote["clientRequestId"]?.DeepClone() };
            });
            hub.Handle("quotes", "cancel", (p, changes) =>
            {
                var quote = _quotes.Find(x => (string)x["requestId"] == (string)p["requestId"] && (string)x["clientRequestId"] == (string)p["clientRequestId"])
                            ?? throw new Refusal(404, $"Unknown quote '{p["requestId"]}'");
                quote["state"] = "CANCELLED";
                changes.Add(("quotes", quote));
                return quote;
            });

            hub.Handle("borrow", "create", (p, changes) =>
            {
                var order = Refusal.Required(p, "order").DeepClone().AsObject();
                if (_borrowOrders.Any(x => (string)x["clientOrderId"] == (string)order["clientOrderId"]))
                    throw new Refusal(409, $"ClientOrderId '{order["clientOrderId"]}' is already used.");
                order["orderId"] = NextId("B");
                order["state"] = "PENDING";
                order["approvedQuantity"] = 0;
                order["timestamp"] = DateTimeOffset.UtcNow.ToString("O");
                order["lastModifiedTime"] = order["timestamp"]!.DeepClone();
                // The client sends the rate as a string; the feed carries it as a number.
                if (order["rate"] != null)
                    order["rate"] = decimal.Parse((string)order["rate"]!, CultureInfo.InvariantCulture);
                _borrowOrders.Add(order);
                changes.Add(("borrow", order));
                return new JsonObject { ["orderId"] = order["orderId"]!.DeepClone(), ["clientOrderId"] = order["clientOrderId"]?.DeepClone() };
            });

            hub.Handle("compliances", "approval decision", (p, changes) => Approve(p, changes, true));
            hub.Handle("compliances", "approval response", (p, changes) => Approve(p, changes, false));

            hub.AddFeed("quotes", new Feed("quotes", p => _quotes, (p, x) => x));
            hub.AddFeed("borrow", new Feed("orders", p => _borrowOrders, (p, x) => x));
            hub.AddFeed("compliances", new Feed("complianceViolations", p => _violations, (p, x) => x));
            hub.AddFeed("tradingcapabilities", new Feed("tradingcapabilities", p => Rows("tradingcapabilities"), (p, x) => null));
        }

        private IEnumerable<JsonObject> Rows(string name)
        {
            return _data[name]!.AsArray().Select(x => x!.AsObject());
        }

        private static bool Contains(JsonNode value, string term)
        {
            return value != null && ((string)value!).Contains(term, StringComparison.OrdinalIgnoreCase);
        }

        private JsonObject Product(Func<JsonObject, bool> match, JsonNode asked)
        {
            return Rows("products").FirstOrDefault(match) ?? throw new Refusal(404, $"Unknown product '{asked}'");
        }

        private JsonObject Broker(JsonObject p)
        {
            return _data["algoStrategies"]![(string)p["broker"] ?? ""] as JsonObject ?? throw new Refusal(404, $"Unknown broker '{p["broker"]}'");
        }

        private string NextId(string prefix)
        {
            return prefix + ++_lastId;
        }

        /// <summary>
        /// Copies the comments and each order's decision onto the violation; a decision also sets
        /// the violation's state to the decisions' status.
        /// </summary>
        private JsonNode Approve(JsonObject p, List<(string Feed, JsonNode Item)> changes, bool isDecision)
        {
            var sent = Refusal.Required(p, "complianceViolation");
            var violation = _violations.Find(x => (string)x["complianceViolationId"] == (string)sent["complianceViolationId"])
                            ?? throw new Refusal(404, $"Unknown compliance violation '{sent["complianceViolationId"]}'");
            var orders = violation["complianceViolatingOrders"]!.AsArray();
            var decided = (sent["complianceViolatingOrders"]?.AsArray() ?? new JsonArray())
                .Select(x => (Sent: x!, Held: orders.FirstOrDefault(o => (string)o!["orderId"] == (string)x!["orderId"]) ?? throw new Refusal(404, $"Unknown order '{x!["orderId"]}'")))
                .ToList();

            foreach (var name in new[] { "seniorComment", "userComment" }.Where(x => sent[x] != null))
                violation[name] = sent[name]!.DeepClone();
            foreach (var (order, held) in decided)
            {
                held!["decision"] = order["decision"]?.DeepClone();
                if (isDecision && order["decision"]?["status"] != null)
                    violation["state"] = order["decision"]!["status"]!.DeepClone();
            }
            changes.Add(("compliances", violation));
            return violation;
        }
    }
}
