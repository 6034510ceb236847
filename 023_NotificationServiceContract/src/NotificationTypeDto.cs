/*
 * Notification severity; NotSet, listed first, is the default value.
 */
namespace NotificationService.Contract
{
    public enum NotificationTypeDto
    {
        NotSet,
        Normal,
        Critical,
    }
}
