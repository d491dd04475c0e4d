/*
 * Kinds of notification, carried in NotificationMessage.Type with its argument array.
 */
namespace QuaroTia.Lib;

public enum NotificationType
{
    UpdateAvailable,
    ExternalMediaShield,
    TrustedZone,
}
