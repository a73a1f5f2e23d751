/*
 * Exercises orders end to end: single and batched order actions, pair registration with its
 * generated ATDL strings, order, position, execution and analytics feeds, and the pair service.
 * Helpers build LIMIT orders with a fresh ClientOrderId on every call, and tests keep their rows
 * apart from other tests' by using a new GUID as the internal account or symbol, because every
 * test shares one fixture and sees everyone's orders and executions. Feeds are collected into
 * Updates instances and awaited by predicate; subscription objects are disposed to stop
 * deliveries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Parameters;
using Xunit;

namespace Taldeto.Oems.WebService.Tests
{
    /// <summary>
    /// Sharing the collection name with CatalogTests keeps all of these tests from running in
    /// parallel with those.
    /// </summary>
    [Collection("stand-in")]
    public class OrderTests
    {
        private readonly StandIn _standIn;

        public OrderTests(SharedStandIn standIn)
        {
            _standIn = standIn;
        }

        private static OrderRegister Order(string symbol = "VOD.L", string side = "BUY", string internalAccount = "IA1", decimal quantity = 100)
        {
            return new OrderRegister
            {
                Order = new OrderRegisterParameters
                {
                    ClientOrderId = Guid.NewGuid().ToString(), Broker = "BRK", BrokerAccount = "ACC", InternalAccount = internalAccount, Condition = "NORMAL",
                    Symbol = symbol, SymbolType = "REUTERS", Side = side, OrderType = "LIMIT", LimitPrice = 10, Quantity = quantity,
                },
            };
        }

        private static string Id(JsonElement reply) => reply.GetProperty("orderId").GetString();

        private static string State(JsonElement reply) => reply.GetProperty("state").GetString();

        [Fact]
        public async Task AnOrderIsRegisteredSentAmendedExecutedAndCancelled()
        {
            using var client = await _standIn.Connect();
            var orders = client.OrderService;
            var order = Order();

            // The reply must echo the ClientOrderId that was sent, and its orderId addresses the
            // order from here on.
            var registered = await orders.Register(order);
            Assert.Equal(order.Order.ClientOrderId, registered.GetProperty("clientOrderId").GetString());
            var orderId = Id(registered);

            // Send accepts an anonymous object that carries only the orderId.
            Assert.Equal("SENT", State(await orders.Send(new { orderId })));
            // This amend addresses the order by ClientOrderId alone and doubles the quantity from
            // 100 to 200.
            var amended = await orders.Amend(new OrderAmend { Order = new OrderAmendParameters { ClientOrderId = order.Order.ClientOrderId, Quantity = 200 } });
            Assert.Equal(200, amended.GetProperty("quantity").GetDecimal());
            // AmendAndSend wraps the changes in an "order" object and leaves the order SENT with
            // the new limit price.
            var amendedAgain = await orders.AmendAndSend(new { order = new { orderId, limitPrice = 11 } });
            Assert.Equal(11, amendedAgain.GetProperty("limitPrice").GetDecimal());
            Assert.Equal("SENT", State(amendedAgain));
            // A plain Amend, addressed by orderId, also returns the updated order.
            Assert.Equal(12, (await orders.Amend(new { order = new { orderId, limitPrice = 12 } })).GetProperty("limitPrice").GetDecimal());

            // Executes 50 of the 200 at 10.5; the reply names the order and marks the execution
            // manual.
            var execution = await orders.ManualExecution(new { orderId, quantity = 50, price = 10.5 });
            Assert.Equal(orderId, Id(execution));
            Assert.True(execution.GetProperty("isManual").GetBoolean());

            // The first cancel gives both ids; the second gives only the ClientOrderId, and
            // cancelling an already cancelled order still returns CANCELLED rather than an error.
            Assert.Equal("CANCELLED", State(await orders.Cancel(new OrderCancel { OrderId = orderId, ClientOrderId = order.Order.ClientOrderId })));
            Assert.Equal("CANCELLED", State(await orders.Cancel(new { clientOrderId = order.Order.ClientOrderId })));
        }

        [Fact]
        public async Task ARepeatedClientOrderIdOrAnUnknownOrderIsRefused()
        {
            using var client = await _standIn.Connect();
            var order = Order();
            await client.OrderService.RegisterAndSend(order);

            // Registering the same instance repeats its ClientOrderId; the refusal must carry a
            // non-zero Code.
            var repeated = await Assert.ThrowsAsync<ResponseErrorException>(() => client.OrderService.Register(order));
            Assert.NotEqual(0, repeated.Code);
            await Assert.ThrowsAsync<ResponseErrorException>(() => client.OrderService.Send(new { orderId = "no-such-order" }));
        }

        [Fact]
        public async Task BatchesRegisterAndChangeSeveralOrders()
        {
            using var client = await _standIn.Connect();
            // The action name is passed as a string; "registerAndSend" returns one reply per
            // order, two here.
            var registered = await client.OrderService.Batch(new List<OrderRegister> { Order(), Order() }, "registerAndSend");
            Assert.Equal(2, registered.Count);

            // Casting each anonymous object to object builds a List<object>, so ids[0] can be
            // mixed later with a different anonymous shape.
            var ids = registered.Select(x => (object)new { orderId = Id(x) }).ToList();
            // Cancelling both orders from one batch must cancel every item.
            var cancelled = await client.OrderService.Batch(ids, "cancel");
            Assert.All(cancelled, x => Assert.Equal("CANCELLED", State(x)));

            // A refused item comes back as its error message, after the successes.
            var mixed = await client.OrderService.Batch(new List<object> { ids[0], new { orderId = "no-such-order" } }, "send");
            Assert.Equal("SENT", State(mixed[0]));
            // The refused item is a JSON string, not an object, so reading "state" from it would
            // throw.
            Assert.Equal(JsonValueKind.String, mixed[1].ValueKind);
        }

        /// <summary>
        /// Returns the first list the merging callback gets for one internal account. Because the
        /// return awaits inside the using block, the subscription is disposed only after the
        /// snapshot has arrived.
        /// </summary>
        private static async Task<List<JsonElement>> Snapshot(APIClient client, string internalAccount)
        {
            var snapshot = new Updates<List<JsonElement>>();
            using (await client.OrderService.Subscribe(new OrderSubscriptionParameters { Filter = new OrderSubscriptionFilterParameters { InternalAccount = internalAccount } }, x => snapshot.Add(x.ToList())))
                return await snapshot.WaitFor(x => true);
        }

        [Fact]
        public async Task RegisterPairBuildsTheAtdlStringsOrChecksThem()
        {
            using var client = await _standIn.Connect();
            // A fresh account keeps the snapshots below to this test's pair orders.
            var account = Guid.NewGuid().ToString();
            PairOrderRegister Leg(string symbol, string side) => new PairOrderRegister { Order = Order(symbol, side, account).Order };

            // With PairSettings the client builds both ATDL strings itself; the two legs must get
            // different order ids.
            var (first, second) = await client.OrderService.RegisterPair(Leg("VOD.L", "BUY"), Leg("BP.L", "SELL"), new PairSettings());
            Assert.NotEqual(Id(first), Id(second));

            var orders = await Snapshot(client, account);
            Assert.Equal(2, orders.Count);
            // Both legs must share a single groupingId.
            Assert.Single(orders.Select(x => x.GetProperty("groupingId").GetString()).Distinct());
            Assert.All(orders, x => Assert.Equal("PAIR", x.GetProperty("groupingType").GetString()));
            // Both legs carry the identical broker string, so it describes the whole pair rather
            // than one leg; the test pins it character for character.
            Assert.All(orders, x => Assert.Equal("8500:PAIRS;7621:1;6004:0.1;6003:1.5;6101:BP.L;6001:VOD.L;6000:RATIO;6111:2;6011:1;6107:20;6007:10;6115:N;6015:Y;6041:ACTIVE;6110:LAST;6010:PASSIVE;6117:BRK;6017:BRK",
                x.GetProperty("workBrkSpecATDL").GetString()));
            // The description lists the second leg's instrument before the first's; only its
            // prefix is checked.
            Assert.All(orders, x => Assert.StartsWith("Strategy:PAIRS;Version:1;target_spread:0.1;target_ratio:1.5;leg2_instrument:BP.L;leg1_instrument:VOD.L;",
                x.GetProperty("workATDLDescription").GetString()));

            // A flag given as a bool counts as its text "true" would.
            var (primaryFirst, _) = await client.OrderService.RegisterPair(Leg("VOD.L", "BUY"), Leg("BP.L", "SELL"), new SecondLegPrimary());
            Assert.Contains("6115:Y;6015:N;", (await Snapshot(client, account)).Single(x => Id(x) == Id(primaryFirst)).GetProperty("workBrkSpecATDL").GetString());

            var checkedFirst = Leg("VOD.L", "BUY");
            var checkedSecond = Leg("BP.L", "SELL");
            // Filling both ATDL fields in advance makes RegisterPair check them instead of
            // building them, and no settings object is passed.
            foreach (var leg in new[] { checkedFirst, checkedSecond })
            {
                leg.Order.WorkATDLDescription = "Strategy:PAIRS";
                leg.Order.WorkBrkSpecATDL = "8500:PAIRS";
            }
            await client.OrderService.RegisterPair(checkedFirst, checkedSecond);
            // The checked pair registers successfully, raising the account to 2 + 2 + 2 = 6
            // orders.
            Assert.Equal(6, (await Snapshot(client, account)).Count);
        }

        [Fact]
        public async Task OrderSubscriptionsMergeTheSnapshotPagesAndStopOnDispose()
        {
            using var client = await _standIn.Connect();
            var account = Guid.NewGuid().ToString();
            // Registering before subscribing makes these three orders part of the snapshot rather
            // than live updates.
            for (var i = 0; i < 3; i++)
                await client.OrderService.Register(Order(internalAccount: account));
            // The factory gives each subscription its own parameters object; IsParent = false is
            // part of the filter.
            var parameters = new Func<OrderSubscriptionParameters>(() => new OrderSubscriptionParameters { Filter = new OrderSubscriptionFilterParameters { InternalAccount = account, IsParent = false } });

            var merged = new Updates<List<JsonElement>>();
            var raw = new Updates<JsonElement>();
            var typedLists = new Updates<List<OrderUpdate>>();
            var typed = new Updates<OrderSubscriptionUpdate>();
            using var mergedSubscription = await client.OrderService.Subscribe(parameters(), x => merged.Add(x.ToList()));
            var rawSubscription = await client.OrderService.Subscribe(parameters(), x => raw.Add(x));
            using var typedListSubscription = await client.OrderService.SubscribeDeserialized(parameters(), (IEnumerable<OrderUpdate> x) => typedLists.Add(x.ToList()));
            using var typedSubscription = await client.OrderService.SubscribeDeserialized(parameters(), (OrderSubscriptionUpdate x) => typed.Add(x));

            // Two pages of two and one reach the merging callback as one list of three.
            Assert.Equal(3, (await merged.WaitFor(x => true)).Count);
            await raw.WaitFor(x => x.GetProperty("isComplete").GetBoolean());
            // The page feed gets both pages in order: the first incomplete, the last complete.
            Assert.Equal(new[] { false, true }, raw.Items.Select(x => x.GetProperty("isComplete").GetBoolean()));
            await typed.WaitFor(x => x.IsComplete);
            Assert.Equal(new[] { 2, 1 }, typed.Items.Select(x => x.Orders.Count));
            // The typed list callback gets pages unmerged, so a list of one (the second page) must
            // arrive, unlike the JsonElement list callback above.
            await typedLists.WaitFor(x => x.Count == 1);
            Assert.All(typedLists.Items.SelectMany(x => x), x => Assert.Equal("REGISTERED", x.State));

            rawSubscription.Dispose();
            var registered = await client.OrderService.Register(Order(internalAccount: account));
            await client.OrderService.Send(new { orderId = Id(registered) });
            // The live update after Send must come as a page whose first order is the new one in
            // state SENT.
            var live = await typed.WaitFor(x => x.Orders[0].State == "SENT");
            Assert.Equal(Id(registered), live.Orders[0].OrderId);
            // The merging callback gets live updates as single-row lists.
            await merged.WaitFor(x => x.Count == 1 && x[0].GetProperty("state").GetString() == "SENT");
            Assert.Equal(2, raw.Items.Count);
        }

        /// <summary>
        /// The order is always registered with the default quantity of 100; only the executed
        /// quantity and price come from the arguments.
        /// </summary>
        private async Task<string> Execute(APIClient client, string symbol, string side, decimal quantity, decimal price, string account = "IA1")
        {
            var orderId = Id(await client.OrderService.RegisterAndSend(Order(symbol, side, account)));
            await client.OrderService.ManualExecution(new { orderId, quantity, price });
            return orderId;
        }

        [Fact]
        public async Task PositionsFollowTheExecutions()
        {
            using var client = await _standIn.Connect();
            // A GUID symbol keeps these position rows apart from every other test's executions.
            var symbol = Guid.NewGuid().ToString();
            var merged = new Updates<JsonElement>();
            var typed = new Updates<PositionSubscriptionUpdate>();
            using var mergedSubscription = await client.PositionService.Subscribe(new PositionSubscriptionParameters(), x => { foreach (var row in x) merged.Add(row); });
            using var typedSubscription = await client.PositionService.SubscribeDeserialized(new PositionSubscriptionParameters(), (PositionSubscriptionUpdate x) => typed.Add(x));

            // IA1 buys 100 and then executes 30 with side "SSE"; IA2 sells 20, so its row should
            // end at net -20.
            await Execute(client, symbol, "BUY", 100, 10);
            await Execute(client, symbol, "SSE", 30, 10);
            await Execute(client, symbol, "SELL", 20, 10, "IA2");

            // The feed may show the row at intermediate values, so the wait is on the final net of
            // 100 - 30 = 70, with the 30 counted as short.
            var row = await merged.WaitFor(x => x.GetProperty("symbol").GetString() == symbol && x.GetProperty("netPosition").GetDecimal() == 70);
            Assert.Equal(30, row.GetProperty("shortPosition").GetDecimal());
            await typed.WaitFor(x => x.Positions.Any(p => p.Symbol == symbol && p.InternalAccount == "IA2" && p.NetPosition == -20));

            var rows = new Updates<PositionUpdate>();
            var raw = new Updates<JsonElement>();
            // Subscribing after the executions must deliver the current rows straight away as the
            // snapshot.
            using var listSubscription = await client.PositionService.SubscribeDeserialized(new PositionSubscriptionParameters(), (IEnumerable<PositionUpdate> x) => { foreach (var p in x) rows.Add(p); });
            using var rawSubscription = await client.PositionService.Subscribe(new PositionSubscriptionParameters(), (JsonElement x) => raw.Add(x));
            var position = await rows.WaitFor(x => x.Symbol == symbol && x.InternalAccount == "IA1");
            // The IA1 row holds long 100, short 30 and net 100 - 30 = 70.
            Assert.Equal((100m, 30m, 70m), (position.LongPosition, position.ShortPosition, position.NetPosition));
            await raw.WaitFor(x => x.GetProperty("isComplete").GetBoolean());
        }

        [Fact]
        public async Task ExecutionsAndAnalyticsFollowManualExecutions()
        {
            using var client = await _standIn.Connect();
            var symbol = Guid.NewGuid().ToString();
            // Each call builds new parameters for the fresh symbol, starting an hour back so every
            // execution of this test falls in the window.
            var analytics = new Func<AnalyticsSubscriptionParameters>(() => new AnalyticsSubscriptionParameters { Symbol = symbol, StartTime = DateTimeOffset.UtcNow.AddHours(-1).ToString("O") });
            var executions = new Updates<JsonElement>();
            var executionPages = new Updates<JsonElement>();
            var rows = new Updates<JsonElement>();
            var analyticsPages = new Updates<JsonElement>();
            using var executionSubscription = await client.ExecutionService.Subscribe(new ExecutionSubscriptionParameters(), x => { foreach (var e in x) executions.Add(e); });
            using var executionPageSubscription = await client.ExecutionService.Subscribe(new ExecutionSubscriptionParameters(), (JsonElement x) => executionPages.Add(x));
            using var analyticsSubscription = await client.AnalyticsService.Subscribe(analytics(), x => { foreach (var r in x) rows.Add(r); });
            using var analyticsPageSubscription = await client.AnalyticsService.Subscribe(analytics(), (JsonElement x) => analyticsPages.Add(x));
            // Before any execution the new symbol's first row must show zero accumulated volume.
            Assert.Equal(0, (await rows.WaitFor(x => true)).GetProperty("accVol").GetDecimal());

            // Buying 100 at 10 and selling 100 at 12 gives accVol 200 and vwap (100 × 10 + 100 ×
            // 12) / 200 = 11, so both sides count.
            var orderId = await Execute(client, symbol, "BUY", 100, 10);
            await Execute(client, symbol, "SELL", 100, 12);

            var execution = await executions.WaitFor(x => x.GetProperty("orderId").GetString() == orderId);
            Assert.Equal((100m, 10m, symbol), (execution.GetProperty("quantity").GetDecimal(), execution.GetProperty("price").GetDecimal(), execution.GetProperty("symbol").GetString()));
            // The page must list this order's execution first.
            await executionPages.WaitFor(x => x.GetProperty("executions")[0].GetProperty("orderId").GetString() == orderId);
            var row = await rows.WaitFor(x => x.GetProperty("accVol").GetDecimal() == 200);
            Assert.Equal(11, row.GetProperty("vwap").GetDecimal());
            // The page form of the same row must reach the 200 volume too.
            await analyticsPages.WaitFor(x => x.GetProperty("analytics")[0].GetProperty("accVol").GetDecimal() == 200);
        }

        [Fact]
        public async Task PairsAreRegisteredSentAmendedCancelledAndPairedUp()
        {
            using var client = await _standIn.Connect();
            var pairs = client.PairService;
            // Both legs use the same symbol and differ only in name and side.
            PairOrder Leg(string name, string side) => new PairOrder
            {
                LegName = name, ClientOrderId = Guid.NewGuid().ToString(), Broker = "BRK", BrokerAccount = "ACC", Symbol = "VOD.L", SymbolType = "REUTERS", Side = side, Quantity = 10,
            };
            PairRegisterParameters Pair() => new PairRegisterParameters
            {
                AlgoId = "PAIRS-1", Broker = "BRK", Strategy = "RATIO", AlgoFields = new { target_ratio = 1.5 }, Orders = new List<PairOrder> { Leg("leg1", "BUY"), Leg("leg2", "SELL") },
            };

            var registered = await pairs.Register(Pair());
            var pairId = registered.GetProperty("pairId").GetString();
            var legs = registered.GetProperty("orders").EnumerateArray().ToList();
            // The reply lists the legs in the order they were sent.
            Assert.Equal(new[] { "leg1", "leg2" }, legs.Select(x => x.GetProperty("legName").GetString()));

            await pairs.Send(new { pairId });
            // Amending by pairId alone must return the new strategy.
            Assert.Equal("MEAN", (await pairs.Amend(new { pairId, strategy = "MEAN" })).GetProperty("strategy").GetString());
            // Each leg is cancelled by the legName and orderId from the register reply.
            var cancel = new PairCancelParameters { Orders = legs.Select(x => new PairCancelOrder { LegName = x.GetProperty("legName").GetString(), OrderId = Id(x) }).ToList() };
            var cancelled = await pairs.Cancel(cancel);
            Assert.All(cancelled.GetProperty("orders").EnumerateArray(), x => Assert.Equal("CANCELLED", State(x)));

            var sent = await pairs.RegisterAndSend(Pair());
            // RegisterAndSend creates a new pair rather than reusing the cancelled one.
            Assert.NotEqual(pairId, sent.GetProperty("pairId").GetString());

            var first = await client.OrderService.Register(Order());
            var second = await client.OrderService.Register(Order(side: "SELL"));
            // PairUp joins two existing orders, one addressed by orderId and the other by
            // clientOrderId.
            var pairedUp = await pairs.PairUp(new PairUpParameters
            {
                Strategy = "RATIO", Broker = "BRK", AlgoId = "PAIRS-1", AlgoFields = new { },
                Orders = new List<PairUpOrder> { new PairUpOrder { LegName = "leg1", OrderId = Id(first) }, new PairUpOrder { LegName = "leg2", ClientOrderId = second.GetProperty("clientOrderId").GetString() } },
            });
            // The reply must list both orders by orderId, in leg order.
            Assert.Equal(new[] { Id(first), Id(second) }, pairedUp.GetProperty("orders").EnumerateArray().Select(Id));

            await Assert.ThrowsAsync<ResponseErrorException>(() => pairs.Send(new { pairId = "no-such-pair" }));
            var oneLeg = new PairUpParameters { Orders = new List<PairUpOrder> { new PairUpOrder { OrderId = Id(first) } } };
            // Assert.Throws, not ThrowsAsync, so the one-leg request must throw while PairUp is
            // being called, before any task exists to await; the task is discarded.
            var refused = Assert.Throws<ValidationException>(() => { _ = pairs.PairUp(oneLeg); });
            Assert.Equal("PairUp must contain at least two legs in the orders list.", refused.Message);
        }
    }
}
