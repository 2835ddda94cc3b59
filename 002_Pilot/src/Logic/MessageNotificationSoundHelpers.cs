/*
 * Maps a notification type and a sound identifier to a raw sound resource. A blank identifier or
 * "normal" picks the type's default, which is chat_reminder for reminders and chat_message for
 * everything else. A known sound name picks that sound, and any unknown name falls back to
 * chat_message.
 */
namespace Pilot.Logic
{
    public static class MessageNotificationSoundHelpers
    {
        public static int GetSoundResourceId(this MessageNotificationType type, string soundIdentifier)
        {
            if (string.IsNullOrWhiteSpace(soundIdentifier) || soundIdentifier == "normal")
                return type switch
                {
                    MessageNotificationType.NewMessage => Resource.Raw.chat_message,
                    MessageNotificationType.Reminder => Resource.Raw.chat_reminder,
                    _ => Resource.Raw.chat_message
                };
            return soundIdentifier switch
            {
                "chat_message" => Resource.Raw.chat_message,
                "chat_reminder" => Resource.Raw.chat_reminder,
                "chat_message_2" => Resource.Raw.chat_message_2,
                "notification" => Resource.Raw.notification,
                _ => Resource.Raw.chat_message
            };
        }
    }
}
