namespace QuaroTia.Lib.SoftwareDisabler;

/// <summary>
/// The vendor's Fn and function keys utility and its service.
/// </summary>
public class FnKeysDisabler : AbstractSoftwareDisabler
{
    protected override string[] Keywords => ["FnAndFunctionKeys"];
}
