namespace QuaroTia.Lib.SoftwareDisabler;

/// <summary>
/// The vendor's Vantage app and its services.
/// </summary>
public class VantageDisabler : AbstractSoftwareDisabler
{
    protected override string[] Keywords => ["Vantage"];
}
