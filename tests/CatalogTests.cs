/*
 * Drives the product, algo-definition, quote, borrow, compliance and trading-capability services
 * through a client from the shared StandIn fixture, checking both direct JSON replies and
 * subscription feeds. Each test opens its own client, subscribes callbacks that push into Updates
 * collectors, sends requests, then awaits the first collected item that matches a predicate. Most
 * feeds are subscribed twice: once with a callback that takes a collection, whose rows are added
 * one by one, and once with a (JsonElement x) callback that receives whole pages. Refusals are
 * expected as exceptions of an exact type.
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
    /// Tests in one xunit collection never run in parallel with each other; OrderTests uses the
    /// same collection name, so the two classes run one test at a time against the same fixture.
    /// </summary>
    [Collection("stand-in")]
    public class CatalogTests
    {
        private readonly StandIn _standIn;

        /// <summary>
        /// The fixture arrives as SharedStandIn but is kept as a StandIn, so SharedStandIn must be
        /// a StandIn or convert to one.
        /// </summary>
        public CatalogTests(SharedStandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// GetProperty throws KeyNotFoundException when the name is absent, and GetString throws
        /// unless the value is a string or null, so a reply with a missing or non-string field
        /// fails the test here.
        /// </summary>
        private static string Text(JsonElement element, string name) => element.GetProperty(name).GetString();

        [Fact]
        public async Task ProductsAreSearchedAndLookedUp()
        {
            using var client = await _standIn.Connect();
            var products = client.ProductService;

            // The term "vo" must match exactly these two symbols in this order, so the assertion
            // also depends on result ordering; the next line shows that Limit trims the same
            // search to one result.
            Assert.Equal(new[] { "VOD.L", "VOW3.DE" }, (await products.GenericSearch(new ProductSearchParameters { SearchTerm = "vo" })).Select(x => Text(x, "symbol")));
            Assert.Single(await products.GenericSearch(new ProductSearchParameters { SearchTerm = "vo", Limit = 1 }));
            // Decimal equality ignores scale, so a reply of 0.050 still equals 0.05m.
            Assert.Equal(0.05m, (await products.GetMarketProperties(new ProductMarketPropertiesParameters { TaldetoCode = "T-BP" })).GetProperty("tickSize").GetDecimal());
            Assert.Equal("Vodafone Group", Text(await products.GetProductDetails(new ProductDetailsParameters { Symbol = "VOD.L", SymbolType = "reuters" }), "name"));

            // Assert.ThrowsAsync demands the exact exception type, so an unknown symbol must raise
            // ResponseErrorException itself and not a subclass or an empty result.
            await Assert.ThrowsAsync<ResponseErrorException>(() => products.GetProductDetails(new ProductDetailsParameters { Symbol = "NOPE.L" }));
        }

        [Fact]
        public async Task AlgoStrategiesAndTheirFieldsAreListed()
        {
            using var client = await _standIn.Connect();
            var algos = client.AlgoDefinitionService;

            var strategies = await algos.GetAlgoStrategies(new AlgoStrategiesParameters { Symbol = "VOD.L", SymbolType = "REUTERS", Broker = "BRK" });
            Assert.Equal(new[] { "TWAP", "VWAP" }, strategies.GetProperty("strategies").EnumerateArray().Select(x => x.GetString()));
            var details = await algos.GetAlgoDetails(new AlgoDetailsParameters { Symbol = "VOD.L", Broker = "BRK", AlgoStrategy = "TWAP" });
            // Without AlgoField all three fields of the strategy come back.
            Assert.Equal(3, details.GetProperty("fields").GetArrayLength());
            // Naming AlgoField narrows "fields" to that one entry; Single() below throws if the
            // filter returns none or several.
            var field = await algos.GetAlgoDetails(new AlgoDetailsParameters { Symbol = "VOD.L", Broker = "BRK", AlgoStrategy = "TWAP", AlgoField = "EndTime" });
            Assert.Equal("EndTime", Text(field.GetProperty("fields").EnumerateArray().Single(), "name"));

            // An unknown broker is refused rather than answered with an empty strategy list.
            await Assert.ThrowsAsync<ResponseErrorException>(() => algos.GetAlgoStrategies(new AlgoStrategiesParameters { Symbol = "VOD.L", Broker = "NOPE" }));
        }

        [Fact]
        public async Task QuotesAreRequestedFollowedAndCancelled()
        {
            using var client = await _standIn.Connect();
            var merged = new Updates<JsonElement>();
            var raw = new Updates<JsonElement>();
            // The lambda that loops over x selects the overload whose callback receives a
            // collection of rows, which are flattened into merged one at a time.
            using var mergedSubscription = await client.QuoteService.Subscribe(new QuotesSubscriptionParameters(), x => { foreach (var q in x) merged.Add(q); });
            using var rawSubscription = await client.QuoteService.Subscribe(new QuotesSubscriptionParameters(), (JsonElement x) => raw.Add(x));

            // A fresh GUID lets the feed entry for this request be told apart from quotes made by
            // other tests on the same feed.
            var clientRequestId = Guid.NewGuid().ToString();
            var reply = await client.QuoteService.Request(new QuotesRequest
            {
                Quote = new QuotesRequestParameters
                {
                    ClientRequestId = clientRequestId, Symbol = "EUR=", SymbolType = "REUTERS", Broker = "BRK", BrokerAccount = "ACC", Side = "BUY", Quantity = 1000000,
                    IncludedDealers = new List<string> { "DEALER1" }, ExcludedDealers = new List<string>(),
                },
            });
            var requestId = Text(reply, "requestId");
            Assert.Equal("REQUESTED", Text(await merged.WaitFor(x => Text(x, "clientRequestId") == clientRequestId), "state"));

            await client.QuoteService.Cancel(new QuotesCancelParameters { RequestId = requestId, ClientRequestId = clientRequestId });
            // The cancellation is confirmed on the page feed by searching every quote in each page
            // for this requestId in state CANCELLED.
            await raw.WaitFor(x => x.GetProperty("quotes").EnumerateArray().Any(q => Text(q, "requestId") == requestId && Text(q, "state") == "CANCELLED"));
            // The test shows only that this repeat cancel with a different ClientRequestId is
            // refused; it does not show whether the mismatch or the earlier cancel causes the
            // refusal.
            await Assert.ThrowsAsync<ResponseErrorException>(() => client.QuoteService.Cancel(new QuotesCancelParameters { RequestId = requestId, ClientRequestId = "other" }));
        }

        private static BorrowOrderCreate Borrow(string clientOrderId = null) => new BorrowOrderCreate
        {
            Order = new BorrowCreateParameters
            {
                ClientOrderId = clientOrderId ?? Guid.NewGuid().ToString(), Symbol = "VOD.L", SymbolType = "REUTERS", Broker = "BRK", PrimeBroker = "PB",
                BrokerAccount = "ACC", RequestedQuantity = 5000, Rate = "0.25",
            },
        };

        [Fact]
        public async Task BorrowOrdersAreCreatedAndReachAllFourFeeds()
        {
            using var client = await _standIn.Connect();
            var borrow = client.BorrowService;
            var merged = new Updates<JsonElement>();
            var raw = new Updates<JsonElement>();
            var typedLists = new Updates<BorrowUpdate>();
            var typed = new Updates<BorrowSubscriptionUpdate>();
            using var mergedSubscription = await borrow.Subscribe(new BorrowSubscriptionParameters(), x => { foreach (var o in x) merged.Add(o); });
            using var rawSubscription = await borrow.Subscribe(new BorrowSubscriptionParameters(), (JsonElement x) => raw.Add(x));
            // The IEnumerable<BorrowUpdate> parameter type picks the deserializing overload that
            // hands over typed rows, while the next line's BorrowSubscriptionUpdate type gets each
            // whole typed page.
            using var typedListSubscription = await borrow.SubscribeDeserialized(new BorrowSubscriptionParameters(), (IEnumerable<BorrowUpdate> x) => { foreach (var o in x) typedLists.Add(o); });
            using var typedSubscription = await borrow.SubscribeDeserialized(new BorrowSubscriptionParameters(), (BorrowSubscriptionUpdate x) => typed.Add(x));

            var created = Borrow();
            var orderId = Text(await borrow.Create(created), "orderId");
            // Batch returns one reply per item in the list; every order id is expected to begin
            // with "B".
            var batch = await borrow.Batch(new List<BorrowOrderCreate> { Borrow(), Borrow() }, "create");
            Assert.All(batch, x => Assert.StartsWith("B", Text(x, "orderId")));

            var update = await typedLists.WaitFor(x => x.OrderId == orderId);
            // The order's Rate, sent as the string "0.25", must come back as the decimal 0.25,
            // with nothing approved yet.
            Assert.Equal(("PENDING", 0.25m, 5000, 0), (update.State, update.Rate, update.RequestedQuantity, update.ApprovedQuantity));
            // A Timestamp still at DateTime.MinValue would mean the field was not filled in by
            // deserialization.
            Assert.True(update.Timestamp > DateTime.MinValue);
            // The second batch item is looked for on the whole-page typed feed to show that
            // batched orders reach the feeds too.
            await typed.WaitFor(x => x.Orders.Any(o => o.OrderId == Text(batch[1], "orderId")));
            Assert.Equal(created.Order.ClientOrderId, Text(await merged.WaitFor(x => Text(x, "orderId") == orderId), "clientOrderId"));
            await raw.WaitFor(x => x.GetProperty("orders").EnumerateArray().Any(o => Text(o, "orderId") == orderId));

            // Reusing the first order's ClientOrderId makes the create a duplicate, which must be
            // refused.
            await Assert.ThrowsAsync<ResponseErrorException>(() => borrow.Create(Borrow(created.Order.ClientOrderId)));
            // ThrowsAsync matches the exact type, so the unsupported "amend" batch action must
            // raise OemsWebServiceException itself, not the ResponseErrorException used for the
            // other refusals.
            await Assert.ThrowsAsync<OemsWebServiceException>(() => borrow.Batch(new List<BorrowOrderCreate> { Borrow() }, "amend"));
        }

        /// <summary>
        /// Builds one violating order with a single decision; only the comment and decision status
        /// vary between callers.
        /// </summary>
        private static ComplianceViolationApprovalParameters Approval(string id, string comment, string status) => new ComplianceViolationApprovalParameters
        {
            ComplianceViolationId = id, UserComment = comment,
            ComplianceViolationOrders = new[] { new ComplianceViolatingOrderApproval { OrderId = "O-903", Decision = new ComplianceDecision { DecisionMaker = "carol", DecisionTime = "2026-12-13T10:00:00Z", Status = status } } },
        };

        [Fact]
        public async Task ComplianceDecisionsAndResponsesReachTheViolationFeed()
        {
            using var client = await _standIn.Connect();
            var merged = new Updates<JsonElement>();
            var raw = new Updates<JsonElement>();
            using var mergedSubscription = await client.ComplianceService.SubscribeViolations("REUTERS", x => { foreach (var v in x) merged.Add(v); });
            using var rawSubscription = await client.ComplianceService.SubscribeViolations("REUTERS", (JsonElement x) => raw.Add(x));
            // CV2 has to be on the feed before any decision is sent, so it comes from the feed's
            // initial rows.
            Assert.Equal("RestrictedList", Text((await merged.WaitFor(x => Text(x, "complianceViolationId") == "CV2")).GetProperty("violatedCompliances")[0], "limitName"));

            await client.ComplianceService.SendApprovalDecision(new ComplianceViolationApprovalDecision { ComplianceViolationParameters = Approval("CV2", "checked", "APPROVED") });
            // The decision is checked through the feed rather than a reply: CV2 must reappear in
            // state APPROVED.
            var decided = await merged.WaitFor(x => Text(x, "complianceViolationId") == "CV2" && Text(x, "state") == "APPROVED");
            // The decision maker sent in Approval must be carried back on the violating order.
            Assert.Equal("carol", Text(decided.GetProperty("complianceViolatingOrders")[0].GetProperty("decision"), "decisionMaker"));

            await client.ComplianceService.SendApprovalResponse(new ComplianceViolationApprovalResponse { ComplianceViolationParameters = Approval("CV2", "acknowledged", "REJECTED") });
            // The response is found on the page feed by its "acknowledged" comment; TryGetProperty
            // is used because rows may lack userComment.
            var responded = await raw.WaitFor(x => x.GetProperty("complianceViolations").EnumerateArray().Any(v => v.TryGetProperty("userComment", out var comment) && comment.GetString() == "acknowledged"));
            // Even though this response sends status REJECTED, the first violation on that page
            // must still read APPROVED, so the response is not expected to change the state set by
            // the decision.
            Assert.Equal("APPROVED", Text(responded.GetProperty("complianceViolations")[0], "state"));

            // A decision for an unknown violation id is refused.
            await Assert.ThrowsAsync<ResponseErrorException>(() => client.ComplianceService.SendApprovalDecision(new ComplianceViolationApprovalDecision { ComplianceViolationParameters = Approval("CV9", "", "APPROVED") }));
        }

        [Fact]
        public async Task TradingCapabilitiesArriveAsASnapshot()
        {
            using var client = await _standIn.Connect();
            var rows = new Updates<List<JsonElement>>();
            var raw = new Updates<JsonElement>();
            // Each callback call is copied into a list so later assertions do not depend on
            // re-enumerating the delivered sequence.
            using var listSubscription = await client.TradingCapabilityService.Subscribe(x => rows.Add(x.ToList()));
            using var rawSubscription = await client.TradingCapabilityService.Subscribe((JsonElement x) => raw.Add(x));

            // Pages of two and one reach the list callback as one list of three.
            Assert.Equal(new[] { "BRK", "ALGOX", "DMA" }, (await rows.WaitFor(x => true)).Select(x => Text(x, "broker")));
            // The page feed must end with a page whose isComplete is true.
            await raw.WaitFor(x => x.GetProperty("isComplete").GetBoolean());
        }
    }
}
