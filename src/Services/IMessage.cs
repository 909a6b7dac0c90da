namespace Solmedex.Services
{
    /// <summary>
    /// Toasts; the platform gives the implementation.
    /// </summary>
    public interface IMessage
    {
        void ShortTime(string message);
        void LongTime(string message);
    }
}
