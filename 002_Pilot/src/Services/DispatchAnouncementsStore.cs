/*
 * Keeps a log of received announcements as one JSON array string under a single key in the app's
 * private shared preferences. Optional audio is saved as a file in the app's files directory,
 * named by the announcement's code. Every change reads the whole list through
 * GetStoredAnouncements, edits it in memory and writes it all back with Commit. Stored text that
 * fails to parse is wiped and read as an empty log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Pilot.Logic;
using Pilot.Logic.Models;

namespace Pilot.Services;

public class DispatchAnouncementsStore
{
    private ISharedPreferences _contextPref;

    public DispatchAnouncementsStore()
    {
        _contextPref = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
    }

    public IList<SavedMessage> GetStoredAnouncements()
    {
        // When no preferences were obtained, the null-conditional leaves stored null.
        // IsNullOrWhiteSpace covers that case as well as the empty-string default for a missing
        // key.
        var stored = _contextPref?.GetString(ApplicationStrings.ApplicationMessagesLog, string.Empty);
        if (string.IsNullOrWhiteSpace(stored))
        {
            return new List<SavedMessage>();
        }

        try
        {
            return JsonSerializer.Deserialize<List<SavedMessage>>(stored, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true })!;
        }
        catch (Exception e)
        {
            // Any parse failure discards the whole log, so later reads start from an empty list
            // instead of failing the same way again.
            CleanStoredAnouncements();
            return new List<SavedMessage>();
        }
    }

    public async Task StoreAnouncementAsync(AnnouncementRequestModel announcement,  byte[]? audioData = null)
    {
        var storedMessages = GetStoredAnouncements();
        // A missing Inserted time falls back to the device's local time at the moment of storing.
        // Code doubles as the audio file name.
        var newMessage = new SavedMessage
        {
            Timestamp = announcement.Inserted ?? DateTime.Now,
            Code = announcement.Identifier,
            Destination = announcement.Destination,
            Text = announcement.Message,
            HasAudio = announcement.HasAudio,
        };
        storedMessages.Add(newMessage);
        // Commit writes synchronously, so the text entry is saved before the audio step runs.
        var editPrefs = _contextPref.Edit();
        editPrefs?.PutString(ApplicationStrings.ApplicationMessagesLog, JsonSerializer.Serialize(storedMessages));
        editPrefs?.Commit();
        if (audioData != null)
        {
            // Audio is keyed by code, so a later announcement with the same code replaces the
            // earlier file.
            await StoreAudioFileAsync(audioData, newMessage.Code);
        }
    }

    public string GetAudioFilePathForMessage(string messageId)
    {
        // Only builds the path inside the app's files directory; a message without audio still
        // gets a path.
        return Application.Context.GetFileStreamPath(messageId).AbsolutePath;
    }

    public void MarkAnnouncementAsRead(string id)
    {
        var storedAnouncements = this.GetStoredAnouncements();
        // Every entry with a matching code is marked, since codes are not checked for uniqueness
        // when stored. With no match, the unchanged list is still written back.
        var anouncements = storedAnouncements.Where(e => e.Code == id);
        if (anouncements != null && anouncements.Count() > 0)
        {
            foreach (var anouncement in anouncements)
            {
                anouncement.Read = true;
                anouncement.ReadTimeStamp = DateTime.Now;
            }
        }
        
        var pref = _contextPref.Edit();
        pref?.PutString(ApplicationStrings.ApplicationMessagesLog, JsonSerializer.Serialize(storedAnouncements));
        pref?.Commit();
    }

    public void CleanStoredAnouncements()
    {
        var pref = _contextPref.Edit();
        // An empty string is enough to clear the log, because reads treat it as no log.
        pref?.PutString(ApplicationStrings.ApplicationMessagesLog, string.Empty);
        pref?.Commit();
    }

    public async Task StoreAudioFileAsync(byte[] audioData, string id)
    {
        var outputPath = Application.Context.GetFileStreamPath(id).AbsolutePath;
        await File.WriteAllBytesAsync(outputPath, audioData);
    }

    
}
