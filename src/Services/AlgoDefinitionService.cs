/*
 * Checks algo strategy and algo detail queries, then sends them as request/reply calls on the
 * "algo" service of the session. Each public method runs its own validator first. When the
 * parameters fail, it throws ValidationException with the validator's message, and no request is
 * sent. Valid parameters go through SendRequest, which returns the reply data as a JsonElement
 * task.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    internal class AlgoDefinitionService : IAlgoDefinitionService
    {
        private readonly ISession _session;
        /// <summary>
        /// Each service instance creates its own validators rather than having them injected; each
        /// validator's Validate returns an (isValid, message) pair.
        /// </summary>
        private readonly AlgoStrategiesValidator _strategiesValidator = new AlgoStrategiesValidator();
        private readonly AlgoDetailsValidator _detailsValidator = new AlgoDetailsValidator();

        public AlgoDefinitionService(ISession session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
        }

        public Task<JsonElement> GetAlgoStrategies(AlgoStrategiesParameters parameters)
        {
            var (isValid, validationMessage) = _strategiesValidator.Validate(parameters);
            if (!isValid)
                throw new ValidationException(validationMessage);

            return SendRequest("get-algo-strategies", parameters);
        }

        public Task<JsonElement> GetAlgoDetails(AlgoDetailsParameters parameters)
        {
            var (isValid, validationMessage) = _detailsValidator.Validate(parameters);
            if (!isValid)
                throw new ValidationException(validationMessage);

            return SendRequest("get-algo-details", parameters);
        }

        /// <summary>
        /// The two public calls differ only in the action name; the service name "algo" is fixed
        /// here.
        /// </summary>
        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("algo", action, parameters);
        }
    }
}
