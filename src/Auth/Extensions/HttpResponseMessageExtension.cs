/*
 * Turns the HTTP reply to a token request into a RefreshTokenResponse, or throws when the status
 * is not a success. The body is read once as a string and reused by both branches. On failure it
 * is parsed as an OAuth2 error, and FailureMessage builds the text when no error description can
 * be read.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Taldeto.Oems.WebService.Exceptions;

namespace Taldeto.Oems.WebService.Auth.Extensions
{
    public static class HttpResponseMessageExtension
    {
        public static RefreshTokenResponse ToRefreshTokenResponse(this HttpResponseMessage response, ILogger log = null)
        {
            // Blocks on the async read, so this call holds its thread until the whole body has
            // arrived.
            var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            log?.LogInformation($"Received a message with status code {response.StatusCode}");

            if (!response.IsSuccessStatusCode)
            {
                OAuth2ResponseBase oauthError = null;
                // Parse errors are swallowed, so a body that is not JSON falls through to the
                // plain HttpRequestException below.
                try { oauthError = System.Text.Json.JsonSerializer.Deserialize<OAuth2ResponseBase>(responseBody); } catch { }

                if (oauthError == null || oauthError.ErrorDescription == null)
                {
                    throw new HttpRequestException(FailureMessage(response, responseBody));
                }

                // Only reached with a non-null ErrorDescription; the parsed body is kept on the
                // exception.
                throw new OAuth2Exception((int)response.StatusCode, "Authentication failed: " + oauthError?.ErrorDescription, oauthError);
            }

            // A success body that is not valid JSON makes JsonSerializer throw here.
            return System.Text.Json.JsonSerializer.Deserialize<RefreshTokenResponse>(responseBody);
        }

        /// <summary>
        /// Builds the error text from the status code and the raw body.
        /// </summary>
        private static string FailureMessage(HttpResponseMessage response, string responseBody)
        {
            return $"HTTP request failed with status code {response.StatusCode}: {responseBody}";
        }
    }
}
