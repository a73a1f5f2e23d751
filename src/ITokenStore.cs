/*
 * Starts the token flow and raises an event each time the refresh response changes.
 */
using System;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    interface ITokenStore : IDisposable
    {
        event EventHandler<RefreshTokenResponse> RefreshTokenResponseChanged;

        Task<RefreshTokenResponse> Start();

        bool IsAccessTokenFlow();
    }
}
