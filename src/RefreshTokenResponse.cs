/*
 * Token-endpoint reply, mapped by its JSON field names, and also the shape serialized to the
 * shared token file. ExpiresIn is remaining seconds, and ExpiresAt is Unix seconds, which
 * RefreshTokenStore computes itself.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService
{
    public class RefreshTokenResponse
    {
        [JsonPropertyName("refresh_token")]
        public string RefreshToken {get; set;}

        [JsonPropertyName("access_token")]
        public string AccessToken {get; set;}

        [JsonPropertyName("id_token")]
        public string IdToken {get; set;}

        [JsonPropertyName("expires_in")]
        public long ExpiresIn {get; set;}

        [JsonPropertyName("expires_at")]
        public long ExpiresAt {get; set;}
    }
}
