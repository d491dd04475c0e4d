namespace QuaroTia.Lib.SoftwareDisabler;

/// <summary>
/// The vendor's Legion Zone app and its services.
/// </summary>
public class LegionZoneDisabler : AbstractSoftwareDisabler
{
    protected override string[] Keywords => ["LegionZone"];
}
