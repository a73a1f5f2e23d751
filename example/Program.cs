/*
 * Main needs exactly four arguments and otherwise returns 2 without touching the network. A first
 * client, built without a user or group, serves only to fetch the users and their groups. A second
 * client logs in as the first of those users and is connected before any order call. The order
 * feed is subscribed before the order is registered, so the callback can print each change to this
 * order, picked out by its fresh clientOrderId.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Taldeto.Oems.WebService;
using Taldeto.Oems.WebService.Parameters;

namespace Example
{
    /// <summary>
    /// Connects with client credentials, lists the users and groups, follows the order feed while
    /// one order is registered, sent and executed by hand, then disposes the client.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example <api endpoint> <token endpoint> <client id> <client secret>");
                return 2;
            }

            // No user or group is given here, so this client is disposed straight after the fetch
            // and before the users are printed.
            var probe = new APIClient(args[0], args[1], args[2], clientSecret: args[3]);
            var users = await probe.FetchAvailableUsers().ConfigureAwait(false);
            probe.Dispose();
            foreach (var (name, groups) in users)
                Console.WriteLine($"user {name}: groups {string.Join(", ", groups)}");

            // First throws if the fetch yields no user, or if the chosen user has no group.
            var user = users.Keys.First();
            using var client = new APIClient(args[0], args[1], args[2], users[user].First(), user, clientSecret: args[3]);
            await client.Connect().ConfigureAwait(false);

            var clientOrderId = Guid.NewGuid().ToString();
            // Using declarations are disposed in reverse order, so on return the subscription ends
            // before the client does.
            using var subscription = await client.OrderService.Subscribe(new OrderSubscriptionParameters(), orders =>
            {
                foreach (var order in orders.Where(x => x.GetProperty("clientOrderId").GetString() == clientOrderId))
                    Console.WriteLine($"order {order.GetProperty("orderId")}: {order.GetProperty("state")}, executed {order.GetProperty("executedQuantity")} at {order.GetProperty("averagePrice")}");
            }).ConfigureAwait(false);

            var registered = await client.OrderService.Register(new OrderRegister
            {
                Order = new OrderRegisterParameters
                {
                    ClientOrderId = clientOrderId, Broker = "BRK", BrokerAccount = "ACC", InternalAccount = "IA1", Condition = "NORMAL",
                    Symbol = "VOD.L", SymbolType = "REUTERS", Side = "BUY", OrderType = "LIMIT", LimitPrice = 101.5m, Quantity = 100,
                },
            }).ConfigureAwait(false);
            // Later calls address the order by the orderId from this reply, not by clientOrderId.
            var orderId = registered.GetProperty("orderId").GetString();
            await client.OrderService.Send(new { orderId }).ConfigureAwait(false);
            var execution = await client.OrderService.ManualExecution(new { orderId, quantity = 100, price = 101.25 }).ConfigureAwait(false);
            Console.WriteLine($"execution {execution.GetProperty("executionId")}: {execution.GetProperty("quantity")} at {execution.GetProperty("price")}");

            // Updates run on the session's own worker, so give them a moment to arrive.
            await Task.Delay(1000).ConfigureAwait(false);
            return 0;
        }
    }
}
