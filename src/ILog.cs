namespace Taldeto.Oems.WebService
{
    /// <summary>
    /// Four-level logging contract that takes plain strings.
    /// </summary>
    interface ILog
    {
        void Debug(string v);
        void Info(string v);
        void Warn(string v);
        void Error(string v);
    }
}
