/*
 * Four-level logging sink that accepts plain string messages.
 */
namespace Taldeto.Oems.WebService
{
    interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
