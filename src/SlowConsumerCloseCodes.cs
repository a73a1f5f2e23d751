/*
 * WebSocket close codes in the 4000–4999 range that WebSocket reserves for private use.
 */
namespace Taldeto.Oems.WebService
{
    public static class SlowConsumerCloseCodes
    {
        public const int HardLimit = 4001;
        public const int GracePeriod = 4002;
    }
}
