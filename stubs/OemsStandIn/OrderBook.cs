// Stand-in order book: orders, pairs and manual executions held in memory, with the order,
// execution, position and analytics feeds worked out from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace OemsStandIn
{
    /// <summary>
    /// An order is the JSON the client sent plus orderId, state, the executed figures and
    /// creationTime. Every change goes out on the feeds it touches.
    /// </summary>
    public class OrderBook
    {
        private static readonly string[] LongSides = { "BUY", "BTC", "MARGIN" };
        private static readonly string[] ShortSides = { "SELL", "SHORT", "SSE" };

        private readonly List<JsonObject> _orders = new();
        private readonly List<JsonObject> _executions = new();
        private readonly Dictionary<string, JsonObject> _pairs = new();
        private int _lastId;

        public OrderBook(Hub hub)
        {
            hub.Handle("orders", "register", (p, changes) => Register(Refusal.Required(p, "order"), "REGISTERED", changes));
            hub.Handle("orders", "registerAndSend", (p, changes) => Register(Refusal.Required(p, "order"), "SENT", changes));
            hub.Handle("orders", "send", (p, changes) => Change(Find(p), changes, "SENT"));
            hub.Handle("orders", "amend", (p, changes) => Change(Amend(p), changes));
            hub.Handle("orders", "amendAndSend", (p, changes) => Change(Amend(p), changes, "SENT"));
            hub.Handle("orders", "cancel", (p, changes) => Change(Find(p), changes, "CANCELLED"));
            hub.Handle("orders", "manualExecution", ManualExecution);

            hub.Handle("pairs", "register", (p, changes) => RegisterPair(p, "REGISTERED", changes));
            hub.Handle("pairs", "registerAndSend", (p, changes) => RegisterPair(p, "SENT", changes));
            hub.Handle("pairs", "send", (p, changes) =>
            {
                var pair = Pair(p);
                foreach (var leg in pair["orders"]!.AsArray())
                    Change(Find(leg!.AsObject()), changes, "SENT");
                return pair;
            });
            hub.Handle("pairs", "amend", (p, changes) =>
            {
                var pair = Pair(p);
                foreach (var (name, value) in p.Where(x => x.Key != "pairId" && x.Key != "orders" && x.Value != null))
                    pair[name] = value!.DeepClone();
                return pair;
            });
            hub.Handle("pairs", "cancel", (p, changes) =>
            {
                var orders = Legs(p).Select(Find).ToList();
                return new JsonObject { ["orders"] = new JsonArray(orders.Select(x => Change(x, changes, "CANCELLED")).ToArray()) };
            });
            hub.Handle("pairs", "pairUp", (p, changes) => Group(p, Legs(p).Select(x => (x, Find(x))).ToList(), changes));

            hub.AddFeed("orders", new Feed("orders", p => _orders.Where(x => Matches(p, x)), (p, x) => Matches(p, x) ? x : null));
            hub.AddFeed("executions", new Feed("executions", p => _executions, (p, x) => x));
            hub.AddFeed("positions", new Feed("positions",
                p => _executions.Select(x => ((string)x["symbol"], (string)x["internalAccount"])).Distinct().Select(x => Position(x.Item1, x.Item2)),
                (p, x) => Position((string)x["symbol"], (string)x["internalAccount"])));
            hub.AddFeed("analytics", new Feed("analytics",
                p => new[] { Analytics(p) },
                (p, x) => (string)x["symbol"] == (string)p["symbol"] && InWindow(p, x) ? Analytics(p) : null));
        }

        private static List<JsonObject> Legs(JsonObject p)
        {
            return (p["orders"] as JsonArray ?? throw new Refusal(400, "Missing parameter 'orders'")).Select(x => x!.AsObject()).ToList();
        }

        private string NextId(string prefix)
        {
            return prefix + ++_lastId;
        }

        private static string Now()
        {
            return DateTimeOffset.UtcNow.ToString("O");
        }

        private void CheckNewClientOrderIds(IEnumerable<JsonObject> orders)
        {
            var clientOrderIds = orders.Select(x => (string)x["clientOrderId"]).Where(x => x != null).ToList();
            var used = clientOrderIds.FirstOrDefault(x => clientOrderIds.Count(y => y == x) > 1 || _orders.Any(o => (string)o["clientOrderId"] == x));
            if (used != null)
                throw new Refusal(409, $"ClientOrderId '{used}' is already used.");
        }

        private JsonObject Register(JsonObject sent, string state, List<(string Feed, JsonNode Item)> changes)
        {
            CheckNewClientOrderIds(new[] { sent });
            var order = Add(sent, state, changes);
            return new JsonObject { ["orderId"] = order["orderId"]!.DeepClone(), ["clientOrderId"] = order["clientOrderId"]?.DeepClone() };
        }

        private JsonObject Add(JsonObject sent, string state, List<(string Feed, JsonNode Item)> changes)
        {
            var order = sent.DeepClone().AsObject();
            order["orderId"] = NextId("O");
            order["state"] = state;
            order["executedQuantity"] = 0m;
            order["executedValue"] = 0m;
            order["averagePrice"] = 0m;
            order["creationTime"] = Now();
            _orders.Add(order);
            changes.Add(("orders", order));
            return order;
        }

        /// <summary>
        /// By orderId, else clientOrderId, found at the top level or under "order".
        /// </summary>
        private JsonObject Find(JsonObject p)
        {
            var source = p["order"] as JsonObject ?? p;
            var orderId = (string)source["orderId"];
            var clientOrderId = (string)source["clientOrderId"];
            var order = orderId != null
                ? _orders.Find(x => (string)x["orderId"] == orderId)
                : clientOrderId != null ? _orders.Find(x => (string)x["clientOrderId"] == clientOrderId) : null;
            return order ?? throw new Refusal(404, $"Unknown order '{orderId ?? clientOrderId}'");
        }

        private JsonObject Amend(JsonObject p)
        {
            var order = Find(p);
            foreach (var (name, value) in (p["order"] as JsonObject ?? p).Where(x => x.Key != "orderId" && x.Value != null))
                order[name] = value!.DeepClone();
            return order;
        }

        private static JsonObject Change(JsonObject order, List<(string Feed, JsonNode Item)> changes, string state = null)
        {
            if (state != null)
                order["state"] = state;
            order["lastUpdateTime"] = Now();
            changes.Add(("orders", order));
            return order;
        }

        private JsonNode ManualExecution(JsonObject p, List<(string Feed, JsonNode Item)> changes)
        {
            var order = Find(p);
            var quantity = (decimal?)p["quantity"] ?? throw new Refusal(400, "Missing parameter 'quantity'");
            var price = (decimal?)p["price"] ?? throw new Refusal(400, "Missing parameter 'price'");

            var execution = new JsonObject
            {
                ["executionId"] = NextId("E"),
                ["orderId"] = order["orderId"]!.DeepClone(),
                ["symbol"] = order["symbol"]?.DeepClone(),
                ["side"] = order["side"]?.DeepClone(),
                ["quantity"] = quantity,
                ["price"] = price,
                ["time"] = Now(),
                ["isManual"] = true,
                ["broker"] = order["broker"]?.DeepClone(),
                ["brokerAccount"] = order["brokerAccount"]?.DeepClone(),
                ["internalAccount"] = order["internalAccount"]?.DeepClone(),
            };
            _executions.Add(execution);

            var executedQuantity = (decimal)order["executedQuantity"]! + quantity;
            var executedValue = (decimal)order["executedValue"]! + quantity * price;
            order["previousExecutedQuantity"] = order["executedQuantity"]!.DeepClone();
            order["previousExecutedValue"] = order["executedValue"]!.DeepClone();
            order["executedQuantity"] = executedQuantity;
            order["executedValue"] = executedValue;
            order["averagePrice"] = executedValue / executedQuantity;
            var ordered = (decimal?)order["quantity"];
            Change(order, changes, ordered != null && executedQuantity >= ordered ? "FILLED" : "PARTIALLY_FILLED");

            changes.Add(("executions", execution));
            changes.Add(("positions", execution));
            changes.Add(("analytics", execution));
            return execution;
        }

        private JsonObject Pair(JsonObject p)
        {
            return _pairs.GetValueOrDefault((string)p["pairId"] ?? "") ?? throw new Refusal(404, $"Unknown pair '{p["pairId"]}'");
        }

        private JsonObject RegisterPair(JsonObject p, string state, List<(string Feed, JsonNode Item)> changes)
        {
            var legs = Legs(p);
            CheckNewClientOrderIds(legs);
            return Group(p, legs.Select(x => (x, (JsonObject)null)).ToList(), changes, state);
        }

        /// <summary>
        /// Puts the legs under one new pairId, registering those that are not orders yet.
        /// </summary>
        private JsonObject Group(JsonObject p, List<(JsonObject Leg, JsonObject Order)> legs, List<(string Feed, JsonNode Item)> changes, string state = null)
        {
            var pairId = NextId("P");
            var pair = new JsonObject { ["pairId"] = pairId };
            foreach (var (name, value) in p.Where(x => x.Key != "orders" && x.Value != null))
                pair[name] = value!.DeepClone();

            var summary = new JsonArray();
            foreach (var (leg, existing) in legs)
            {
                var order = existing ?? leg.DeepClone().AsObject();
                order["groupingType"] = "PAIR";
                order["groupingId"] = pairId;
                if (existing == null)
                    order = Add(order, state, changes);
                else
                    Change(order, changes);
                summary.Add(new JsonObject { ["legName"] = leg["legName"]?.DeepClone(), ["orderId"] = order["orderId"]!.DeepClone(), ["clientOrderId"] = order["clientOrderId"]?.DeepClone() });
            }
            pair["orders"] = summary;
            _pairs[pairId] = pair;
            return pair;
        }

        /// <summary>
        /// The filter's isParent and internalAccount, where given; an order without isParent is
        /// not a parent.
        /// </summary>
        private static bool Matches(JsonObject p, JsonNode order)
        {
            var filter = p["filter"] as JsonObject;
            if (filter?["isParent"] != null && (bool)filter["isParent"]! != ((bool?)order["isParent"] ?? false))
                return false;
            return filter?["internalAccount"] == null || (string)filter["internalAccount"] == (string)order["internalAccount"];
        }

        private JsonObject Position(string symbol, string internalAccount)
        {
            var executions = _executions.Where(x => (string)x["symbol"] == symbol && (string)x["internalAccount"] == internalAccount).ToList();
            var longPosition = executions.Where(x => LongSides.Contains((string)x["side"])).Sum(x => (decimal)x["quantity"]!);
            var shortPosition = executions.Where(x => ShortSides.Contains((string)x["side"])).Sum(x => (decimal)x["quantity"]!);
            return new JsonObject
            {
                ["symbol"] = symbol,
                ["internalAccount"] = internalAccount,
                ["longPosition"] = longPosition,
                ["shortPosition"] = shortPosition,
                ["netPosition"] = longPosition - shortPosition,
            };
        }

        private static bool InWindow(JsonObject p, JsonNode execution)
        {
            var time = DateTimeOffset.Parse((string)execution["time"]!);
            var start = DateTimeOffset.Parse((string)p["startTime"] ?? throw new Refusal(400, "Missing parameter 'startTime'"));
            var end = (string)p["endTime"];
            return time >= start && (end == null || time <= DateTimeOffset.Parse(end));
        }

        private JsonObject Analytics(JsonObject p)
        {
            var executions = _executions.Where(x => (string)x["symbol"] == (string)p["symbol"] && InWindow(p, x)).ToList();
            var volume = executions.Sum(x => (decimal)x["quantity"]!);
            var value = executions.Sum(x => (decimal)x["quantity"]! * (decimal)x["price"]!);
            return new JsonObject { ["symbol"] = p["symbol"]?.DeepClone(), ["accVol"] = volume, ["vwap"] = volume == 0 ? 0m : value / volume };
        }
    }
}
