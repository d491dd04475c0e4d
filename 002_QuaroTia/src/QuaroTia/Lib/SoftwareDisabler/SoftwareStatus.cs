namespace QuaroTia.Lib.SoftwareDisabler;

public enum SoftwareStatus
{
    /// <summary>One of its processes or services is running.</summary>
    Enabled,
    /// <summary>Its service is installed but nothing of it runs.</summary>
    Disabled,
    NotFound,
}
