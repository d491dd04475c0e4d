/*
 * Whether the mains adapter is plugged in, or Unknown when undetermined.
 */
namespace QuaroTia.Lib;

public enum PowerAdapterStatus
{
    Connected,
    Disconnected,
    Unknown,
}
