namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// A notification popup that closes itself after a while.
    /// </summary>
    public interface INotificationWindow
    {
        void Show(int closeAfter);

        void Close(bool immediate);
    }
}
