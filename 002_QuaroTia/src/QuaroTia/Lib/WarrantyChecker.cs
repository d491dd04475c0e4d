namespace QuaroTia.Lib;

/// <summary>
/// Warranty checker; the login window only resolves it.
/// </summary>
public class WarrantyChecker
{
}
