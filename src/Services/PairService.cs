using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    using Exceptions;

    /// <summary>
    /// The Pair API allows Buy and Sell orders to be linked as a single 
    /// unit of execution, meaning if one order is filled, both are filled. 
    /// Alternatively if one order is canceled the other is also canceled.
    ///
    /// This service provides methods to support these operations
    /// </summary>
    internal class PairService : IPairService
    {
        /// <summary>
        /// All requests go through this session under the "pairs" service name, so each method
        /// differs only in the action string it sends.
        /// </summary>
        private readonly ISession _session;
        private readonly PairRegisterParametersValidator _pairRegisterValidator = new PairRegisterParametersValidator();
        private readonly PairCancelParametersValidator _pairCancelValidator = new PairCancelParametersValidator();
        private readonly PairUpParametersValidator _pairUpValidator = new PairUpParametersValidator();

        public PairService(ISession session)
        {
            _session = session ?? throw new System.ArgumentNullException(nameof(session));
        }

        /// <summary>
        /// Throws ValidationException before any request is sent when the validator rejects the
        /// parameters, so an invalid registration never reaches the server.
        /// </summary>
        public Task<JsonElement> Register(PairRegisterParameters parameters)
        {
            var (isValid, message) = _pairRegisterValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return SendRequest("register", parameters);
        }

        /// <summary>
        /// No client-side check is made here; the parameters are forwarded as given and any
        /// rejection comes from the server.
        /// </summary>
        public Task<JsonElement> Send(object parameters)
        {
            return SendRequest("send", parameters);
        }

        /// <summary>
        /// Registers and sends in one request, applying the same validation as Register.
        /// </summary>
        public Task<JsonElement> RegisterAndSend(PairRegisterParameters parameters)
        {
            var (isValid, message) = _pairRegisterValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return SendRequest("registerAndSend", parameters);
        }

        /// <summary>
        /// Forwarded without validation, like Send.
        /// </summary>
        public Task<JsonElement> Amend(object parameters)
        {
            return SendRequest("amend", parameters);
        }

        /// <summary>
        /// Throws ValidationException before sending when the cancel validator rejects the
        /// parameters.
        /// </summary>
        public Task<JsonElement> Cancel(PairCancelParameters parameters)
        {
            var (isValid, message) = _pairCancelValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return SendRequest("cancel", parameters);
        }

        /// <summary>
        /// Throws ValidationException before sending when the pair-up validator rejects the
        /// parameters.
        /// </summary>
        public Task<JsonElement> PairUp(PairUpParameters parameters)
        {
            var (isValid, message) = _pairUpValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return SendRequest("pairUp", parameters);
        }

        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("pairs", action, parameters);
        }
    }
}
