// Stand-in token endpoint: issues random tokens for the clients in the data file and remembers them.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace OemsStandIn
{
    /// <summary>
    /// client_credentials checks the client's secret; refresh_token takes the client's initial
    /// refresh token or one issued to that client, which is then used up, as a server that
    /// rotates refresh tokens does. Access and id tokens expire after the data file's
    /// tokenLifetimeSeconds; refresh tokens do not.
    /// </summary>
    public class Tokens
    {
        private record Issued(string ClientId, string Kind, DateTimeOffset Expires);

        private readonly JsonObject _data;
        private readonly ConcurrentDictionary<string, Issued> _issued = new();

        public Tokens(JsonObject data)
        {
            _data = data;
        }

        public JsonObject FindClient(string clientId)
        {
            return _data["clients"]!.AsArray().Select(x => x!.AsObject()).FirstOrDefault(x => (string)x["clientId"]! == clientId);
        }

        public IResult Handle(IFormCollection form)
        {
            var client = FindClient(form["client_id"]);
            if (client == null)
            {
                return Refuse(401, "invalid_client", "Unknown client.");
            }

            switch ((string)form["grant_type"])
            {
                case "client_credentials":
                    if ((string)client["clientSecret"] != form["client_secret"])
                    {
                        return Refuse(401, "invalid_client", "The client secret is wrong.");
                    }
                    break;

                case "refresh_token":
                    var refreshToken = (string)form["refresh_token"];
                    var known = refreshToken == (string)client["refreshToken"]
                                || (refreshToken != null && _issued.TryGetValue(refreshToken, out var issued) && issued.Kind == "refresh" && issued.ClientId == (string)client["clientId"] && _issued.TryRemove(refreshToken, out _));
                    if (!known)
                    {
                        return Refuse(400, "invalid_grant", "The refresh token is not valid for this client.");
                    }
                    break;

                default:
                    return Refuse(400, "unsupported_grant_type", "Only client_credentials and refresh_token are supported.");
            }

            var lifetime = (int)_data["tokenLifetimeSeconds"]!;
            var expires = DateTimeOffset.UtcNow.AddSeconds(lifetime);
            return Results.Json(new JsonObject
            {
                ["access_token"] = Issue((string)client["clientId"], "access", expires),
                ["id_token"] = Issue((string)client["clientId"], "id", expires),
                ["refresh_token"] = Issue((string)client["clientId"], "refresh", DateTimeOffset.MaxValue),
                ["token_type"] = "Bearer",
                ["expires_in"] = lifetime,
            });
        }

        /// <summary>
        /// The client id the token was issued to, or null when the token is unknown, of another
        /// kind or expired.
        /// </summary>
        public string ClientOf(string token, string kind)
        {
            if (token != null && _issued.TryGetValue(token, out var issued) && issued.Kind == kind && issued.Expires > DateTimeOffset.UtcNow)
            {
                return issued.ClientId;
            }
            return null;
        }

        private string Issue(string clientId, string kind, DateTimeOffset expires)
        {
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            _issued[token] = new Issued(clientId, kind, expires);
            return token;
        }

        private static IResult Refuse(int status, string error, string description)
        {
            return Results.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, statusCode: status);
        }
    }
}
