/*
 * Checks the client-side validators of the order, product, algo, analytics, position, execution,
 * borrow, quote and pair services by calling them on a client that never connects. Rejects asserts
 * a ValidationException of exactly that type with an exact message. Passes asserts that the call
 * failed for some other reason, which here means validation let it through to the closed socket.
 * Order and Leg build a base request with a fresh ClientOrderId, and each case changes one or two
 * fields to hit one rule.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Parameters;
using Xunit;

namespace Taldeto.Oems.WebService.Tests
{
    /// <summary>
    /// Every validator runs before anything is sent, so a client that never connects shows them
    /// through its services, as a caller meets them.
    /// </summary>
    public class ValidationTests : IDisposable
    {
        /// <summary>
        /// The address points at loopback port 9 and Connect is never called, so the client serves
        /// only for its services' validation.
        /// </summary>
        private readonly APIClient _client = new APIClient("ws://127.0.0.1:9/ws", "http://127.0.0.1:9/token", "client", clientSecret: "secret");

        public void Dispose()
        {
            _client.Dispose();
        }

        private static async Task Rejects(string message, Func<Task> call)
        {
            // Assert.IsType checks the exact type, so a subclass of ValidationException would not
            // count.
            Assert.Equal(message, Assert.IsType<ValidationException>(await Record.ExceptionAsync(call)).Message);
        }

        /// <summary>
        /// Passing validation means the call gets as far as the socket, which is not open here.
        /// </summary>
        private static async Task Passes(Func<Task> call)
        {
            // A null exception would mean the call succeeded with no open socket, so that case
            // fails as well.
            var exception = await Record.ExceptionAsync(call);
            Assert.IsNotType<ValidationException>(exception);
            Assert.NotNull(exception);
        }

        private static OrderRegister Order(Action<OrderRegisterParameters> change = null)
        {
            // A NORMAL LIMIT buy with a limit price and no stop price, which meets every rule
            // checked below. A new Guid on each call keeps ClientOrderIds unique.
            var order = new OrderRegisterParameters
            {
                ClientOrderId = Guid.NewGuid().ToString(), Broker = "BRK", BrokerAccount = "ACC", Condition = "NORMAL",
                Symbol = "VOD.L", SymbolType = "REUTERS", Side = "BUY", OrderType = "LIMIT", LimitPrice = 10, Quantity = 100,
            };
            change?.Invoke(order);
            return new OrderRegister { Order = order };
        }

        /// <summary>
        /// The order is built when the returned delegate runs, so each run makes a fresh order.
        /// </summary>
        private Func<Task> Register(Action<OrderRegisterParameters> change) => () => _client.OrderService.Register(Order(change));

        [Fact]
        public async Task RegisterNeedsTheRequiredFieldsAKnownSymbolTypeAndSide()
        {
            // The message lists every required field even when only one is missing, here
            // ClientOrderId.
            const string missing = "One or more required parameters are missing. Required parameters: [ClientOrderId, Broker, BrokerAccount, Condition, Symbol, Side, OrderType]";
            await Rejects(missing, Register(o => o.ClientOrderId = null));
            // Condition and Side are matched case-sensitively, so lower-case 'normal' and 'buy'
            // are refused.
            await Rejects("Condition is not valid.", Register(o => o.Condition = "normal"));
            await Rejects("SymbolType is not valid.", Register(o => o.SymbolType = "CUSIP"));
            await Rejects("Side is not valid.", Register(o => o.Side = "buy"));
            // The order validator accepts SymbolType 'forex' in lower case.
            await Passes(Register(o => o.SymbolType = "forex"));
            // RegisterAndSend applies the same checks as Register.
            await Passes(() => _client.OrderService.RegisterAndSend(Order()));
            await Rejects(missing, () => _client.OrderService.RegisterAndSend(Order(o => o.Broker = null)));
        }

        [Fact]
        public async Task WorkedOrdersFollowThePriceRulesOfTheirType()
        {
            // Under WORKED each order type has its own rule on LimitPrice and StopPrice, and the
            // messages name no type. For example, STOP needs LimitPrice 0 and a StopPrice: with
            // LimitPrice null it fails on 'must be 0', and with 0 and 9 it passes below.
            await Rejects("StopPrice is not allowed", Register(o => { o.Condition = "WORKED"; o.OrderType = "LOB"; o.StopPrice = 9; }));
            await Rejects("LimitPrice is required", Register(o => { o.Condition = "WORKED"; o.OrderType = "STLMT"; o.LimitPrice = null; }));
            await Rejects("LimitPrice must be 0", Register(o => { o.Condition = "WORKED"; o.OrderType = "STOP"; o.LimitPrice = null; o.StopPrice = 9; }));
            await Rejects("StopPrice is required", Register(o => { o.Condition = "WORKED"; o.OrderType = "STOPCD"; o.LimitPrice = 0; }));
            await Rejects("StopPrice is required", Register(o => { o.Condition = "WORKED"; o.OrderType = "STOPLMT"; }));
            // VWAP keeps the base LimitPrice of 10, which breaks its rule that LimitPrice be 0.
            await Rejects("LimitPrice must be 0", Register(o => { o.Condition = "WORKED"; o.OrderType = "VWAP"; }));
            await Rejects("StopPrice is not allowed", Register(o => { o.Condition = "WORKED"; o.OrderType = "MKT"; o.LimitPrice = 0; o.StopPrice = 9; }));
            // LIMIT is not among the WORKED order types, so the base order with only Condition
            // changed is refused.
            await Rejects("OrderType is not valid.", Register(o => o.Condition = "WORKED"));
            await Passes(Register(o => { o.Condition = "WORKED"; o.OrderType = "STOP"; o.LimitPrice = 0; o.StopPrice = 9; }));
            await Passes(Register(o => { o.Condition = "WORKED"; o.OrderType = "CD"; o.LimitPrice = 0; }));
        }

        [Fact]
        public async Task NormalOrdersFollowTheDmaPriceRules()
        {
            // Under NORMAL a null LimitPrice does not count as 0, so MARKET needs it set to 0
            // explicitly, as the passing case shows.
            await Rejects("LimitPrice must be 0 for MARKET OrderType", Register(o => { o.OrderType = "MARKET"; o.LimitPrice = null; }));
            await Rejects("StopPrice is not allowed for MARKET OrderType", Register(o => { o.OrderType = "MARKET"; o.LimitPrice = 0; o.StopPrice = 1; }));
            await Rejects("LimitPrice is required for LIMIT OrderType", Register(o => o.LimitPrice = null));
            await Rejects("StopPrice is not allowed for LIMIT OrderType", Register(o => o.StopPrice = 1));
            // STOP still has the base LimitPrice of 10 here, so the limit rule fires even though a
            // StopPrice is given.
            await Rejects("LimitPrice must be 0 for STOP OrderType", Register(o => { o.OrderType = "STOP"; o.StopPrice = 1; }));
            await Rejects("StopPrice is required for STOP OrderType", Register(o => { o.OrderType = "STOP"; o.LimitPrice = 0; }));
            // LOB, which is valid under WORKED, is refused under NORMAL.
            await Rejects("OrderType is not valid.", Register(o => o.OrderType = "LOB"));
            await Passes(Register(o => { o.OrderType = "MARKET"; o.LimitPrice = 0; }));
            // An order with Condition 'FUNARI' and OrderType 'ANY' passes, which shows that
            // Condition chooses which order-type rules apply.
            await Passes(Register(o => { o.Condition = "FUNARI"; o.OrderType = "ANY"; }));
        }

        [Fact]
        public async Task AtdlOrdersNeedWorkedAndBothStrategyFields()
        {
            // TWAP_ATDL under the base NORMAL condition is refused for its condition, even though
            // both strategy fields are missing too.
            await Rejects("Condition must be WORKED", Register(o => o.OrderType = "TWAP_ATDL"));
            // Neither strategy field is enough on its own, so WorkBrkSpecStrategy and
            // WorkBrkSpecATDL must both be present.
            await Rejects("WorkBrkSpecATDL is required for algo order", Register(o => { o.Condition = "WORKED"; o.OrderType = "TWAP_ATDL"; o.WorkBrkSpecStrategy = "TWAP"; }));
            await Rejects("WorkBrkSpecStrategy is required for algo order", Register(o => { o.Condition = "WORKED"; o.OrderType = "TWAP_ATDL"; o.WorkBrkSpecATDL = "6000:1"; }));
            await Passes(Register(o => { o.Condition = "WORKED"; o.OrderType = "TWAP_ATDL"; o.WorkBrkSpecStrategy = "TWAP"; o.WorkBrkSpecATDL = "6000:1"; }));
        }

        [Fact]
        public async Task ShortOrdersFollowTheLocateRules()
        {
            // The SHORT rules build on each other: ShortLocate must be present and be 'Y' or 'N',
            // an 'N' needs a LocateBroker, and a LocateBroker needs 'N'.
            await Rejects("ShortLocate must be set for SHORT orders", Register(o => o.Side = "SHORT"));
            await Rejects("Invalid value for ShortLocate. Valid are 'Y' or 'N'", Register(o => { o.Side = "SHORT"; o.ShortLocate = "X"; }));
            await Rejects("LocateBroker must be set when ShortLocate is 'N'", Register(o => { o.Side = "SHORT"; o.ShortLocate = "N"; }));
            await Rejects("ShortLocate should be N when LocateBroker is provided", Register(o => { o.Side = "SHORT"; o.ShortLocate = "Y"; o.LocateBroker = "LB"; }));
            await Passes(Register(o => { o.Side = "SHORT"; o.ShortLocate = "N"; o.LocateBroker = "LB"; }));
            // SSE is not held to the SHORT locate rules.
            await Passes(Register(o => o.Side = "SSE"));
        }

        [Fact]
        public async Task ParentIdGoesWithAnExplicitChild()
        {
            // A ParentId with IsParent left unset is refused, so only an explicit false goes with
            // a ParentId, and a false without a ParentId is refused too.
            await Rejects("IsParent must be false when ParentId is set", Register(o => o.ParentId = "P1"));
            await Rejects("ParentId must be set when IsParent is false", Register(o => o.IsParent = false));
            await Passes(Register(o => { o.IsParent = false; o.ParentId = "P1"; }));
        }

        [Fact]
        public async Task TimeInForceAndCarriedFlagGoTogether()
        {
            // GTC and GTD each need CarriedFlag, with a separate message for each, and the passing
            // case shows that 'N' is enough.
            await Rejects("CarriedFlag must be included for GTC orders", Register(o => o.TimeInForce = "GTC"));
            await Rejects("CarriedFlag must be included for GTD/SynthGTD orders", Register(o => o.TimeInForce = "GTD"));
            const string timed = "TimeInForce and CarriedFlag must not be set for OPEN, CLOSE, IOC or FOK orders";
            // Under an IOC or CLOSE condition, either field on its own is refused with the same
            // message.
            await Rejects(timed, Register(o => { o.Condition = "IOC"; o.TimeInForce = "DAY"; }));
            await Rejects(timed, Register(o => { o.Condition = "CLOSE"; o.CarriedFlag = "Y"; }));
            await Passes(Register(o => { o.TimeInForce = "GTD"; o.CarriedFlag = "N"; }));
        }

        private Func<Task> Amend(Action<OrderAmendParameters> change)
        {
            // Base amend: an OrderId plus quantity and price, with none of the four algo fields
            // set.
            var order = new OrderAmendParameters { OrderId = "O1", Quantity = 5, LimitPrice = 3 };
            change(order);
            return () => _client.OrderService.Amend(new OrderAmend { Order = order });
        }

        [Fact]
        public async Task AmendNeedsAnIdAndTheAlgoFieldsTogether()
        {
            await Rejects("OrderId or ClientOrderID is required", Amend(o => o.OrderId = null));
            // A ClientOrderID of one space counts as empty and is refused like an empty string.
            await Rejects("ClientOrderID must not be empty string", Amend(o => { o.OrderId = null; o.ClientOrderId = " "; }));
            await Rejects("OrderId must not be empty string", Amend(o => o.OrderId = ""));
            const string together = "OrderType, Condition, WorkBrkSpecStrategy and WorkBrkSpecATDL must be set together";
            // The four fields are all-or-nothing, so setting only OrderType and Condition is
            // refused.
            await Rejects(together, Amend(o => { o.OrderType = "LIMIT"; o.Condition = "NORMAL"; }));
            // For a non-algo order type such as LIMIT, both strategy fields must be sent as empty
            // strings rather than values.
            await Rejects("WorkBrkSpecStrategy must be empty string", Amend(o => { o.OrderType = "LIMIT"; o.Condition = "NORMAL"; o.WorkBrkSpecStrategy = "TWAP"; o.WorkBrkSpecATDL = ""; }));
            await Rejects("WorkBrkSpecATDL must be empty string", Amend(o => { o.OrderType = "LIMIT"; o.Condition = "NORMAL"; o.WorkBrkSpecStrategy = ""; o.WorkBrkSpecATDL = "6000:1"; }));
            // An algo order type on amend needs WORKED, as it does on register.
            await Rejects("Condition must be WORKED", Amend(o => { o.OrderType = "TWAP_ATDL"; o.Condition = "NORMAL"; o.WorkBrkSpecStrategy = "TWAP"; o.WorkBrkSpecATDL = "6000:1"; }));
            await Passes(Amend(o => { o.OrderType = "LIMIT"; o.Condition = "NORMAL"; o.WorkBrkSpecStrategy = ""; o.WorkBrkSpecATDL = ""; }));
            await Passes(Amend(o => { o.OrderType = "TWAP_ATDL"; o.Condition = "WORKED"; o.WorkBrkSpecStrategy = "TWAP"; o.WorkBrkSpecATDL = "6000:1"; }));
        }

        [Fact]
        public async Task CancelNeedsAnIdAndBatchesAreCheckedBeforeSending()
        {
            // Cancel with no id is refused, but an empty ClientOrderId gets past Cancel's check.
            await Rejects("OrderId or ClientOrderID is required", () => _client.OrderService.Cancel(new OrderCancel()));
            await Passes(() => _client.OrderService.Cancel(new OrderCancel { ClientOrderId = "" }));

            var first = Order();
            // The second order reuses the first order's ClientOrderId to trip the batch's
            // uniqueness check.
            var second = Order(o => o.ClientOrderId = first.Order.ClientOrderId);
            // An action that does not fit the items, or items of an anonymous type, fail with an
            // OemsWebServiceException. ThrowsAsync demands that exact type, so these are not
            // ValidationExceptions.
            await Assert.ThrowsAsync<OemsWebServiceException>(() => _client.OrderService.Batch(new List<OrderRegister> { first }, "send"));
            await Assert.ThrowsAsync<OemsWebServiceException>(() => _client.OrderService.Batch(new List<object> { new { orderId = "O1" } }, "register"));
            var repeated = await Assert.ThrowsAsync<ValidationException>(() => _client.OrderService.Batch(new List<OrderRegister> { first, second }, "register"));
            Assert.Equal("ClientOrderId must be unique", repeated.Message);
            // Each item is checked with the single-order rules, and the batch fails with the
            // message of the item that breaks them.
            var invalid = await Assert.ThrowsAsync<ValidationException>(() => _client.OrderService.Batch(new List<OrderRegister> { first, Order(o => o.Side = "HOLD") }, "registerAndSend"));
            Assert.Equal("Side is not valid.", invalid.Message);
        }

        private static PairOrderRegister Leg(string side, Action<OrderRegisterParameters> change = null)
        {
            // A leg carries only identity, instrument and side, and each case changes one field to
            // hit one leg rule.
            var order = new OrderRegisterParameters
            {
                ClientOrderId = Guid.NewGuid().ToString(), Broker = "BRK", BrokerAccount = "ACC", Symbol = "VOD.L", SymbolType = "REUTERS", Side = side,
            };
            change?.Invoke(order);
            return new PairOrderRegister { Order = order };
        }

        [Fact]
        public async Task RegisterPairRefusesBadPairParametersAndLegs()
        {
            var pairs = _client.OrderService;
            // Pair parameters are read from the object's property names. An unknown name such as
            // Colour, or an object lacking most of the names, gets the same generic message.
            var unknown = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY"), Leg("SELL"), new { Strategy = "PAIRS", Colour = "red" }));
            Assert.Equal("invalid pair parameters.", unknown.Message);
            var missing = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY"), Leg("SELL"), new { Strategy = "PAIRS", Version = "1" }));
            Assert.Equal("invalid pair parameters.", missing.Message);
            // Each leg goes through the order checks, so an unknown SymbolType on the second leg
            // is refused.
            var symbolType = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY"), Leg("SELL", o => o.SymbolType = "ISIN"), new PairSettings()));
            Assert.Equal("SymbolType is not valid.", symbolType.Message);
            var first = Leg("BUY");
            // Both legs sharing a ClientOrderId is refused with a message specific to pairs.
            var sameId = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(first, Leg("SELL", o => o.ClientOrderId = first.Order.ClientOrderId), new PairSettings()));
            Assert.Equal("clientOrderId can not be same in both legs.", sameId.Message);
            // The two primary flags must differ, so both set to 'true' is refused.
            var primary = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY"), Leg("SELL"), new BothLegsPrimary()));
            Assert.Equal("leg1_primary and leg2_primary can not be same.", primary.Message);
            // With no pair parameters at all, the error is the required-parameters message rather
            // than 'invalid pair parameters.'.
            var atdl = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY"), Leg("SELL")));
            Assert.StartsWith("One or more required parameters are missing.", atdl.Message);
            // Condition on a leg is case-sensitive, as it is on single orders.
            var condition = await Assert.ThrowsAsync<ValidationException>(() => pairs.RegisterPair(Leg("BUY", o => o.Condition = "worked"), Leg("SELL"), new PairSettings()));
            Assert.Equal("Condition is not valid.", condition.Message);
        }

        [Fact]
        public async Task ProductAlgoAndAnalyticsRequestsNeedTheirFieldsAndAKnownSymbolType()
        {
            // Each product lookup names its one missing field in a 'please provide' message.
            await Rejects("please provide SearchTerm.", () => _client.ProductService.GenericSearch(new ProductSearchParameters()));
            await Rejects("please provide TaldetoCode.", () => _client.ProductService.GetMarketProperties(new ProductMarketPropertiesParameters()));
            await Rejects("please provide Symbol.", () => _client.ProductService.GetProductDetails(new ProductDetailsParameters()));
            // Product details refuse SymbolType 'FOREX'.
            await Rejects("SymbolType is not valid.", () => _client.ProductService.GetProductDetails(new ProductDetailsParameters { Symbol = "EUR=", SymbolType = "FOREX" }));
            const string algoMissing = "one or more required parameters are missing. Required parameters: [Symbol, Broker]";
            // The algo lookups share one message that lists both fields, whichever of the two is
            // missing.
            await Rejects(algoMissing, () => _client.AlgoDefinitionService.GetAlgoStrategies(new AlgoStrategiesParameters { Symbol = "VOD.L" }));
            await Rejects(algoMissing, () => _client.AlgoDefinitionService.GetAlgoDetails(new AlgoDetailsParameters { Broker = "BRK" }));
            await Rejects("SymbolType is not valid.", () => _client.AlgoDefinitionService.GetAlgoDetails(new AlgoDetailsParameters { Symbol = "VOD.L", Broker = "BRK", SymbolType = "RIC" }));
            // The handlers are no-ops, because the call is refused before a handler could be used.
            await Rejects("one or more required parameters are missing. Required parameters: [Symbol, StartTime]", () => _client.AnalyticsService.Subscribe(new AnalyticsSubscriptionParameters { Symbol = "VOD.L" }, (JsonElement _) => { }));
            await Rejects("SymbolType is not valid.", () => _client.PositionService.Subscribe(new PositionSubscriptionParameters { SymbolType = "RIC" }, (JsonElement _) => { }));
            await Rejects("SymbolType is not valid.", () => _client.OrderService.Subscribe(new OrderSubscriptionParameters { SymbolType = "RIC" }, (JsonElement _) => { }));
            await Rejects("SymbolType is not valid.", () => _client.ExecutionService.Subscribe(new ExecutionSubscriptionParameters { SymbolType = "RIC" }, (JsonElement _) => { }));
        }

        /// <summary>
        /// A complete borrow create with every required field set, so a null id or a bad SymbolType
        /// breaks exactly one rule.
        /// </summary>
        private static BorrowOrderCreate Borrow(string clientOrderId, string symbolType = "REUTERS") => new BorrowOrderCreate
        {
            Order = new BorrowCreateParameters { ClientOrderId = clientOrderId, Symbol = "VOD.L", SymbolType = symbolType, Broker = "BRK", PrimeBroker = "PB", BrokerAccount = "ACC" },
        };

        [Fact]
        public async Task BorrowQuoteAndPairRequestsAreCheckedBeforeSending()
        {
            await Rejects("one or more required parameters are missing. Required parameters: [ClientOrderId, Symbol, SymbolType, Broker, PrimeBroker, BrokerAccount]", () => _client.BorrowService.Create(Borrow(null)));
            await Rejects("SymbolType is not valid.", () => _client.BorrowService.Create(Borrow("B1", "FOREX")));
            await Rejects("SymbolType is not valid.", () => _client.BorrowService.Subscribe(new BorrowSubscriptionParameters { SymbolType = "RIC" }, (JsonElement _) => { }));
            // Borrow batches apply the same ClientOrderId uniqueness rule as order batches.
            var repeated = await Assert.ThrowsAsync<ValidationException>(() => _client.BorrowService.Batch(new List<BorrowOrderCreate> { Borrow("B1"), Borrow("B1") }, "create"));
            Assert.Equal("ClientOrderId must be unique", repeated.Message);

            // IncludedDealers is an empty list while ExcludedDealers is still missing, so the
            // request is refused.
            var quote = new QuotesRequestParameters { ClientRequestId = "Q1", Symbol = "EUR=", Broker = "BRK", BrokerAccount = "ACC", IncludedDealers = new List<string>() };
            const string quoteMissing = "one or more required parameters are missing. Required parameters: [ClientRequestId, Symbol, Broker, BrokerAccount, IncludedDealers, ExcludedDealers]";
            await Rejects(quoteMissing, () => _client.QuoteService.Request(new QuotesRequest { Quote = quote }));
            // A request with no Quote at all gets the same missing-fields message.
            await Rejects(quoteMissing, () => _client.QuoteService.Request(new QuotesRequest()));
            // Once both dealer lists are present, even empty, the next rule reached is SymbolType.
            quote.ExcludedDealers = new List<string>();
            quote.SymbolType = "ISIN";
            await Rejects("SymbolType is not valid.", () => _client.QuoteService.Request(new QuotesRequest { Quote = quote }));
            // Cancel needs both RequestId and ClientRequestId.
            await Rejects("one or more required parameters are missing. Required parameters: [RequestId, ClientRequestId]", () => _client.QuoteService.Cancel(new QuotesCancelParameters { RequestId = "R1" }));

            // A single leg, used to show that pairs need more than one.
            var legs = new List<PairOrder> { new PairOrder { LegName = "leg1" } };
            // AlgoFields is left out, so Register reports the required list even though there is
            // also only one leg.
            await Rejects("one or more required parameters are missing. Required parameters: [AlgoId, Broker, Strategy, AlgoFields, Orders]", () => _client.PairService.Register(new PairRegisterParameters { AlgoId = "A", Broker = "BRK", Strategy = "S", Orders = legs }));
            // With every field present, a single leg is refused, and Cancel applies the same leg
            // count to its orders.
            await Rejects("Not enough pair legs", () => _client.PairService.RegisterAndSend(new PairRegisterParameters { AlgoId = "A", Broker = "BRK", Strategy = "S", AlgoFields = new { }, Orders = legs }));
            await Rejects("Not enough pair legs", () => _client.PairService.Cancel(new PairCancelParameters { Orders = new List<PairCancelOrder> { new PairCancelOrder { OrderId = "O1" } } }));
        }
    }
}
