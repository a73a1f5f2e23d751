/*
 * Validates order requests and passes each one to the session under the "orders" resource with an
 * action name, returning the JSON reply; subscription calls are validated and then handed to the
 * list subscriber. Pair registration gives both legs one new grouping id and the "PAIR" type and
 * registers them together. The overload that takes pair parameters also turns them into two
 * semicolon-joined strings that both legs carry. The batch methods look up a single-order method
 * by action name, start one request per item, and return successful replies followed by error
 * messages as JSON strings. The validators are fields built once and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Taldeto.Oems.WebService.Parameters;
using Taldeto.Oems.WebService.Exceptions;

namespace Taldeto.Oems.WebService.Services
{
    internal class OrderService : IOrderService
    {
        /// <summary>
        /// Every request that is not a subscription reaches this session through SendRequest.
        /// </summary>
        private readonly ISession _session;
        /// <summary>
        /// All four subscription methods hand off to this subscriber once the parameters pass the
        /// shared subscription validator.
        /// </summary>
        private readonly IListSubscriberDeserializer<OrderUpdate, OrderSubscriptionUpdate> _listSubscriber;
        private readonly OrderRegisterValidator _registerValidator = new OrderRegisterValidator();
        private readonly PairOrderRegisterValidator _pairRegisterValidator = new PairOrderRegisterValidator();
        /// <summary>
        /// The amend and cancel validators take the optional logger factory, so the constructor
        /// builds them; the other validators need nothing and are built inline.
        /// </summary>
        private readonly OrderAmendValidator _amendValidator;
        private readonly OrderCancelValidator _cancelValidator;
        private readonly OrderSubscriptionValidator _subscriptionValidator = new OrderSubscriptionValidator();

        /// <summary>
        /// Session and subscriber are required and rejected when null; loggerFactory may be left
        /// null and is passed on as is.
        /// </summary>
        public OrderService(ISession session,
            IListSubscriberDeserializer<OrderUpdate, OrderSubscriptionUpdate> listSubscriber, ILoggerFactory loggerFactory = null)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _listSubscriber = listSubscriber ?? throw new ArgumentNullException(nameof(listSubscriber));
            _amendValidator = new OrderAmendValidator(loggerFactory);
            _cancelValidator = new OrderCancelValidator(loggerFactory);
        }

        /// <summary>
        /// The method is not async, so a validation failure is thrown to the caller directly rather
        /// than returned as a faulted task. This overload asks the subscriber to merge the snapshot
        /// with later updates and gives the callback a collection of JSON elements.
        /// </summary>
        public Task<IDisposable> Subscribe(OrderSubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            var (valid, error) = _subscriptionValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return _listSubscriber.SubscribeWithSnapshotMerge(parameters, onUpdate);
        }

        /// <summary>
        /// Same validation as above, but the callback receives one JSON element at a time.
        /// </summary>
        public Task<IDisposable> Subscribe(OrderSubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            var (valid, error) = _subscriptionValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return _listSubscriber.Subscribe(parameters, onUpdate);
        }

        /// <summary>
        /// Same validation; the subscriber delivers each update as an OrderSubscriptionUpdate
        /// object instead of raw JSON.
        /// </summary>
        public Task<IDisposable> SubscribeDeserialized(OrderSubscriptionParameters parameters, Action<OrderSubscriptionUpdate> onUpdate)
        {
            var (valid, error) = _subscriptionValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return _listSubscriber.SubscribeDeserialized(parameters, onUpdate);
        }

        public Task<IDisposable> SubscribeDeserialized(OrderSubscriptionParameters parameters, Action<IEnumerable<OrderUpdate>> onUpdate)
        {
            var (valid, error) = _subscriptionValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            // An Action<IEnumerable<T>> converts to Action<IList<T>> through delegate
            // contravariance, so this call takes the list-callback overload.
            return _listSubscriber.SubscribeDeserialized(parameters, onUpdate);
        }

        /// <summary>
        /// Throws synchronously on invalid input. Batch relies on this to record the failure as a
        /// message instead of a faulted task. RegisterPair also sends each leg through here, so
        /// each leg is validated again with the register validator.
        /// </summary>
        public Task<JsonElement> Register(OrderRegister parameters)
        {
            var (valid, error) = _registerValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return SendRequest("register", parameters);
        }

        /// <summary>
        /// Reads pair parameters by reflection, checks both legs and the parameter names, and
        /// writes the derived grouping and description fields onto the caller's leg objects. It
        /// then registers both legs concurrently and returns their replies in leg order.
        /// </summary>
        public async Task<(JsonElement, JsonElement)> RegisterPair(PairOrderRegister firstOrderParameters, PairOrderRegister secondOrderParameters, Object pairParameters)
        {
            // The "N" format gives 32 hex digits with no hyphens, and both legs share this id.
            string groupId = Guid.NewGuid().ToString("N");
            // Keys are the property names of pairParameters in lower case and values are their
            // ToString() results, so an anonymous object { Strategy = "X", Target_Ratio = 1.5 }
            // gives "strategy" -> "X" and "target_ratio" -> "1.5". A bool gives "true" or "false",
            // as the primary flags and ConversionMap spell them. A property whose value is null
            // counts as not given.
            var pairParametersDict = pairParameters.GetType().GetProperties().Select(x => (Name: x.Name.ToLower(), Value: x.GetValue(pairParameters, null)))
                .Where(x => x.Value != null).ToDictionary(x => x.Name, x => x.Value is bool flag ? (flag ? "true" : "false") : x.Value.ToString());

            // The legs are checked before the parameter names, so a bad leg is reported first.
            var (firstValid, firstError) = _pairRegisterValidator.Validate(firstOrderParameters);
            if (!firstValid)
            {
                throw new ValidationException(firstError);
            }

            var (secondValid, secondError) = _pairRegisterValidator.Validate(secondOrderParameters);
            if (!secondValid)
            {
                throw new ValidationException(secondError);
            }

            // Only the keys of ParametersToTagMapping are allowed. The check ignores case, and
            // since the dictionary keys are already lower case, any extra property rejects the
            // whole call.
            var constants = Constants.ParametersToTagMapping.Keys;
            string[] allowedConstants = new string[Constants.ParametersToTagMapping.Count];
            constants.CopyTo(allowedConstants, 0);
            IEnumerable<string> unknownParameters = pairParametersDict.Keys.Except(allowedConstants, StringComparer.OrdinalIgnoreCase);
            if (unknownParameters.Any())
            {
                throw new ValidationException("invalid pair parameters.");
            }

            // Each of these must be present with a non-null value. ContainsKey is case-sensitive
            // here, which works because the keys were lowercased when the dictionary was built.
            var mandatoryKeys = new[] { "strategy", "version", "leg1_concurrency", "leg2_concurrency", "leg1_executing_broker", "leg2_executing_broker",
                "leg1_execution_style", "leg2_execution_style", "leg1_slice_manual", "leg2_slice_manual", "leg_strategy" , "pairs_ord_status" , "target_ratio" ,"target_spread"};
            if (!mandatoryKeys.All(k => pairParametersDict.ContainsKey(k)))
            {
                throw new ValidationException("invalid pair parameters.");
            }

            // Compared with ==, so the two legs must differ in ClientOrderId exactly as this type
            // defines equality.
            if (firstOrderParameters.Order.ClientOrderId == secondOrderParameters.Order.ClientOrderId)
            {
                throw new ValidationException("clientOrderId can not be same in both legs.");
            }

            string firstSymbol = firstOrderParameters.Order.Symbol;
            string secondSymbol = secondOrderParameters.Order.Symbol;
            // The instruments always come from the legs' symbols and overwrite any value the
            // caller gave under these keys.
            pairParametersDict["leg1_instrument"] = firstSymbol;
            pairParametersDict["leg2_instrument"] = secondSymbol;

            // At most one primary flag is filled in. With neither given, leg 1 becomes primary.
            // With one given, the other gets the opposite value, but only when the given value is
            // exactly "true". Any other text makes the missing leg "true".
            if (!pairParametersDict.ContainsKey("leg1_primary") && !pairParametersDict.ContainsKey("leg2_primary"))
            {
                pairParametersDict["leg1_primary"] = "true";
                pairParametersDict["leg2_primary"] = "false";
            }
            else if (!pairParametersDict.ContainsKey("leg2_primary"))
            {
                pairParametersDict["leg2_primary"] = pairParametersDict["leg1_primary"] == "true" ? "false" : "true";
            }
            else if (!pairParametersDict.ContainsKey("leg1_primary"))
            {
                pairParametersDict["leg1_primary"] = pairParametersDict["leg2_primary"] == "true" ? "false" : "true";
            }

            // Reached with both flags set. The string comparison is case-sensitive, so "true" and
            // "true" is refused, while "True" and "true" passes.
            if (pairParametersDict["leg1_primary"] == pairParametersDict["leg2_primary"])
            {
                throw new ValidationException("leg1_primary and leg2_primary can not be same.");
            }

            // The caller's leg objects are changed in place and keep these values even if a later
            // step throws.
            firstOrderParameters.Order.GroupingId = groupId;
            firstOrderParameters.Order.GroupingType = "PAIR";
            secondOrderParameters.Order.GroupingId = groupId;
            secondOrderParameters.Order.GroupingType = "PAIR";

            // Built in the mapping's own enumeration order and using its key spelling. For
            // example, a mapping key "Strategy" with the value "X" gives the entry "Strategy:X".
            var workATDLDescription = new List<string>();
            foreach (System.Collections.DictionaryEntry pair in Constants.ParametersToTagMapping)
            {
                if (pairParametersDict.ContainsKey(pair.Key.ToString().ToLower()))
                {
                    workATDLDescription.Add(pair.Key.ToString() + ":" + pairParametersDict[pair.Key.ToString().ToLower()]);
                }
            }

            // Both legs get the same string, such as "Strategy:X;Version:2", and a key the caller
            // did not give is simply absent.
            string workATDLDescriptionValue = string.Join(";", workATDLDescription);
            firstOrderParameters.Order.WorkATDLDescription = workATDLDescriptionValue;
            secondOrderParameters.Order.WorkATDLDescription = workATDLDescriptionValue;

            var workBrkSpecATDL = new List<string>();
            // Same keys as above, but each entry is written as "Tag:value". A value is put through
            // ConversionMap when its tag has an entry there. A value that is missing from that
            // tag's map is refused, and at that point both legs have already been changed but not
            // sent.
            foreach (System.Collections.DictionaryEntry pair in Constants.ParametersToTagMapping)
            {
                if (pairParametersDict.ContainsKey(pair.Key.ToString().ToLower()))
                {
                    string value = pairParametersDict[pair.Key.ToString().ToLower()];
                    if (Constants.ConversionMap.ContainsKey(pair.Value.ToString()) &&
                        !Constants.ConversionMap[pair.Value.ToString()].TryGetValue(value, out value))
                    {
                        throw new ValidationException("invalid pair parameters.");
                    }
                    // pair.Value is the tag taken from the mapping, so the entry reads "Tag:value"
                    // after any conversion.
                    workBrkSpecATDL.Add(String.Format("{0}:{1}", pair.Value, value));
                }
            }

            string workBrkSpecATDLValue = string.Join(";", workBrkSpecATDL);
            firstOrderParameters.Order.WorkBrkSpecATDL = workBrkSpecATDLValue;
            secondOrderParameters.Order.WorkBrkSpecATDL = workBrkSpecATDLValue;

            // Both tasks start here. If the second leg's Register throws during validation, the
            // first leg's request has already been started.
            var firstResponseTask = Register(firstOrderParameters);
            var secondResponseTask = Register(secondOrderParameters);

            // Both requests are in flight before either is awaited, and both settle before a
            // failure is thrown, the first leg's if both fail.
            await Task.WhenAll(firstResponseTask, secondResponseTask).ConfigureAwait(false);
            return (await firstResponseTask, await secondResponseTask);
        }

        /// <summary>
        /// Checks each leg with ValidateAtdl and sets only the grouping fields. Any ATDL strings on
        /// the legs go out exactly as the caller set them.
        /// </summary>
        public async Task<(JsonElement, JsonElement)> RegisterPair(PairOrderRegister firstOrderParameters, PairOrderRegister secondOrderParameters)
        {
            string groupId = Guid.NewGuid().ToString("N");

            var (firstValid, firstError) = _pairRegisterValidator.ValidateAtdl(firstOrderParameters);
            if (!firstValid)
            {
                throw new ValidationException(firstError);
            }

            var (secondValid, secondError) = _pairRegisterValidator.ValidateAtdl(secondOrderParameters);
            if (!secondValid)
            {
                throw new ValidationException(secondError);
            }

            // The same rule as the other overload: the two legs cannot share a ClientOrderId.
            if (firstOrderParameters.Order.ClientOrderId == secondOrderParameters.Order.ClientOrderId)
            {
                throw new ValidationException("clientOrderId can not be same in both legs.");
            }

            firstOrderParameters.Order.GroupingId = groupId;
            firstOrderParameters.Order.GroupingType = "PAIR";
            secondOrderParameters.Order.GroupingId = groupId;
            secondOrderParameters.Order.GroupingType = "PAIR";

            var firstResponseTask = Register(firstOrderParameters);
            var secondResponseTask = Register(secondOrderParameters);

            await Task.WhenAll(firstResponseTask, secondResponseTask).ConfigureAwait(false);
            return (await firstResponseTask, await secondResponseTask);
        }

        /// <summary>
        /// Sent without validation; the session gets the object as is.
        /// </summary>
        public Task<JsonElement> Send(object parameters)
        {
            return SendRequest("send", parameters);
        }

        /// <summary>
        /// Uses the same register validator as Register but asks the server to register and send in
        /// one action.
        /// </summary>
        public Task<JsonElement> RegisterAndSend(OrderRegister parameters)
        {
            var (valid, error) = _registerValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return SendRequest("registerAndSend", parameters);
        }

        /// <summary>
        /// Takes any object and skips validation. Overload resolution picks it when the argument's
        /// static type is not OrderAmend, which includes the Batch lookup.
        /// </summary>
        public Task<JsonElement> Amend(object parameters)
        {
            return SendRequest("amend", parameters);
        }

        /// <summary>
        /// Chosen when the argument is typed OrderAmend, and validated before sending.
        /// </summary>
        public Task<JsonElement> Amend(OrderAmend parameters)
        {
            var (valid, error) = _amendValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return SendRequest("amend", parameters);
        }

        /// <summary>
        /// Sent without validation under the "amendAndSend" action.
        /// </summary>
        public Task<JsonElement> AmendAndSend(object parameters)
        {
            return SendRequest("amendAndSend", parameters);
        }

        /// <summary>
        /// Takes any object and skips validation, like Amend(object), and is the overload the Batch
        /// lookup binds to.
        /// </summary>
        public Task<JsonElement> Cancel(object parameters)
        {
            return SendRequest("cancel", parameters);
        }

        /// <summary>
        /// Chosen when the argument is typed OrderCancel, and validated before sending.
        /// </summary>
        public Task<JsonElement> Cancel(OrderCancel parameters)
        {
            var (valid, error) = _cancelValidator.Validate(parameters);

            if (!valid)
            {
                throw new ValidationException(error);
            }

            return SendRequest("cancel", parameters);
        }

        /// <summary>
        /// Every request action in this class goes through here with the fixed resource name
        /// "orders".
        /// </summary>
        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("orders", action, parameters);
        }

        /// <summary>
        /// An unknown or null action throws. Since the method is async, the caller sees the
        /// exception when it awaits the returned task.
        /// </summary>
        public async Task<List<JsonElement>> Batch(IList<Object> parameters, string action)
        {
            // The target type Func<Object, ...> binds each entry to the object overload. So Amend
            // and Cancel requests in a batch skip the OrderAmend and OrderCancel validators.
            Dictionary<string, Func<Object, Task<JsonElement>>> methodDictionary = new Dictionary<string, Func<Object, Task<JsonElement>>>{
                { "send", Send},
                { "amend", Amend},
                { "cancel", Cancel},
            };

            var responses = new List<Task<JsonElement>>();
            IEnumerable<AggregateException> aggregateExceptions = null;
            var failedResponses = new List<JsonElement>();

            if (action == null || !methodDictionary.TryGetValue(action, out Func<Object, Task<JsonElement>> method))
            {
                throw new OemsWebServiceException("Invalid action.");
            }

            // A call that throws before returning a task is recorded as its error message, and the
            // loop goes on to the next item.
            foreach (var p in parameters)
            {
                try
                {
                    responses.Add(method(p));
                }
                catch (Exception ex)
                {
                    // Serializing a string gives a JSON string element, so errors sit in the same
                    // list as server replies.
                    var errorMessage = JsonSerializer.SerializeToElement(ex.Message);
                    failedResponses.Add(errorMessage);
                }
            }

            try
            {
                // WhenAll throws if any task faulted or was canceled. Catching here lets the
                // replies that did succeed still be returned.
                await Task.WhenAll(responses);
            }
            catch (Exception)
            {
                // The query is lazy and only runs at the loop below, when every task has finished.
                // A canceled task has no Exception, so it adds no entry.
                aggregateExceptions = responses.Where(t => t.Exception != null).Select(t => t.Exception);
            }

            // Successful replies keep the order in which their requests were started.
            var tasksResult = responses.Where(t => t.Status == TaskStatus.RanToCompletion).Select(t => t.Result).ToArray();
            if (aggregateExceptions != null) foreach (var exception in aggregateExceptions) { var errorMessage = JsonSerializer.SerializeToElement(exception.Message); failedResponses.Add(errorMessage); }
            // Positions do not match input order. For items A, B and C, where A fails after
            // starting, B throws at once and C succeeds, the result is [C, B's message, A's
            // message].
            var combinedResult = tasksResult.ToList();
            foreach (var response in failedResponses) { combinedResult.Add(response); }
            return combinedResult;
        }

        /// <summary>
        /// Works like the object batch but binds to Register and RegisterAndSend, so each item is
        /// validated again individually.
        /// </summary>
        public async Task<List<JsonElement>> Batch(IList<OrderRegister> parameters, string action)
        {
            Dictionary<string, Func<OrderRegister, Task<JsonElement>>> methodDictionary = new Dictionary<string, Func<OrderRegister, Task<JsonElement>>>{
                { "register", Register},
                { "registerAndSend", RegisterAndSend},
            };

            var responses = new List<Task<JsonElement>>();
            IEnumerable<AggregateException> aggregateExceptions = null;
            var failedResponses = new List<JsonElement>();

            if (action == null || !methodDictionary.TryGetValue(action, out Func<OrderRegister, Task<JsonElement>> method))
            {
                throw new OemsWebServiceException("Invalid action.");
            }

            // The whole list is checked up front, and a failure throws before any request is
            // started.
            var (valid, error) = _registerValidator.ValidateBatch(parameters);
            if (!valid)
            {
                throw new ValidationException(error);
            }

            foreach (var p in parameters)
            {
                try
                {
                    // Register and RegisterAndSend throw synchronously on a bad item. That failure
                    // becomes a message here while the rest of the batch goes ahead.
                    responses.Add(method(p));
                }
                catch (Exception ex)
                {
                    var errorMessage = JsonSerializer.SerializeToElement(ex.Message);
                    failedResponses.Add(errorMessage);
                }
            }
            try
            {
                await Task.WhenAll(responses);
            }
            catch (Exception)
            {
                aggregateExceptions = responses.Where(t => t.Exception != null).Select(t => t.Exception);
            }

            var tasksResult = responses.Where(t => t.Status == TaskStatus.RanToCompletion).Select(t => t.Result).ToArray();
            if (aggregateExceptions != null) foreach (var exception in aggregateExceptions) { var errorMessage = JsonSerializer.SerializeToElement(exception.Message); failedResponses.Add(errorMessage); }
            var combinedResult = tasksResult.ToList();
            foreach (var response in failedResponses) { combinedResult.Add(response); }
            return combinedResult;
        }

        /// <summary>
        /// Sent without validation under the "manualExecution" action.
        /// </summary>
        public Task<JsonElement> ManualExecution(object parameters)
        {
            return SendRequest("manualExecution", parameters);
        }
    }
}
