/*
 * Gives a typed logger from an optional factory, falling back to the shared do-nothing NullLogger
 * when no factory is passed.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Taldeto.Oems.WebService
{
    static class LoggerUtils
    {
        public static ILogger<T> createOrNullLogger<T>(ILoggerFactory? loggerFactory)
        {
            return loggerFactory?.CreateLogger<T>() ?? NullLogger<T>.Instance;
        }
    }
}
