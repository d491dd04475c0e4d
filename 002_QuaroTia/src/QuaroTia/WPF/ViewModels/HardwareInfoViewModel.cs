/*
 * Reads the hardware summary in the background from construction on; Info is null until that read
 * finishes.
 */
using System.ComponentModel;
using QuaroTia.WPF.Service;

namespace QuaroTia.WPF.ViewModels
{
    /// <summary>
    /// The hardware summary for the hardware drawer, read once in the background.
    /// </summary>
    public class HardwareInfoViewModel : INotifyPropertyChanged
    {
        public HardwareInfoViewModel(HardwareInfoService hardwareInfoService)
        {
            // Runs only when the read succeeds, so task.Result cannot throw; after a failure Info
            // stays null.
            Task.Run(hardwareInfoService.GetHardwareInfo).ContinueWith(task =>
            {
                Info = task.Result;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Info)));
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public HardwareInfoSnapshot? Info { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
