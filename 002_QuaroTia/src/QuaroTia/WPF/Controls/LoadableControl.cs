/*
 * Swaps its Content for one progress ring while IsLoading is true and restores the saved content
 * when it turns false.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace QuaroTia.WPF.Controls;

/// <summary>
/// Shows its content, or an indeterminate progress ring in its place while IsLoading is true.
/// </summary>
public class LoadableControl : ContentControl
{
    private readonly ProgressRing _progressRing = new()
    {
        Width = 26,
        Height = 26,
        IsIndeterminate = true,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    private object? _content;
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            // A repeated true would otherwise save the ring as the content and lose the real one.
            if (_isLoading == value)
                return;

            _isLoading = value;
            if (value)
            {
                _content = Content;
                Content = _progressRing;
            }
            else
            {
                // Restores the saved content, replacing any Content set meanwhile.
                Content = _content;
            }
        }
    }
}
