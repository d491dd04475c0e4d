namespace QuaroTia.Lib.Services;

/// <summary>
/// Which popup windows to close: a window of one of the processes (any process when none is given) whose
/// title contains one of the keywords. Names and keywords are compared ignoring case; an empty title never
/// matches.
/// </summary>
public class PopupRule
{
    private readonly string[] _processNames;
    private readonly string[] _titleKeywords;

    public PopupRule(string name, string[] processNames, string[] titleKeywords)
    {
        Name = name;
        _processNames = processNames;
        _titleKeywords = titleKeywords;
    }

    public string Name { get; }

    public bool Enabled { get; set; } = true;

    public bool Matches(string processName, string title)
    {
        if (_processNames.Length > 0 && !_processNames.Contains(processName, StringComparer.OrdinalIgnoreCase))
            return false;
        return _titleKeywords.Any(k => title.Contains(k, StringComparison.OrdinalIgnoreCase));
    }
}
