/*
 * Persists the dispatch chat as a JSON array of ChatMessage under one shared-preferences key, with
 * optional audio saved as files named by message identifier. The async methods that change the
 * list hold a one-slot semaphore across their read, edit and Store steps, so overlapping calls on
 * this instance do not overwrite each other's changes. GetStoredMessages and CleanStoredMessages
 * do not take the semaphore themselves. Unparseable stored data is cleared and read as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Pilot.Logic;
using Pilot.Logic.Models;

namespace Pilot.Services;

public class DispatchMessagesStore
{
    private ISharedPreferences _contextPref;
    /// <summary>
    /// An initial count of one makes this an async-compatible mutual-exclusion lock, which a plain
    /// lock statement cannot provide across an await.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new(1);
    public DispatchMessagesStore()
    {
        _contextPref = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
    }

    public IList<ChatMessage> GetStoredMessages()
    {
        var stored = _contextPref?.GetString(ApplicationStrings.ApplicationDispatchMessagesLog, string.Empty);
        if (string.IsNullOrWhiteSpace(stored))
        {
            return new List<ChatMessage>();
        }

        try
        {
            return JsonSerializer.Deserialize<List<ChatMessage>>(stored, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true })!;
        }
        catch (Exception e)
        {
            // Clearing here takes no lock of its own; when reached from a locked method, it runs
            // inside that method's hold.
            CleanStoredMessages();
            return new List<ChatMessage>();
        }
    }

    public async Task StoreMessageAsync(ChatMessage message, byte[]? audioData = null)
    {
        try
        {

            await _semaphoreSlim.WaitAsync();
            // No identifier check is made here, unlike StoreMessagesAsync, so storing the same
            // message twice keeps both copies.
            var storedMessages = GetStoredMessages();
            storedMessages.Add(message);
            Store(storedMessages);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
        

        // Audio goes to its own file rather than the shared list, so it is written after the
        // semaphore is released.
        if (audioData != null)
        {
            await StoreAudioFileAsync(audioData, message.Identifier);
        }
    }

    public string GetAudioFilePathForMessage(string messageId)
    {
        return Application.Context.GetFileStreamPath(messageId).AbsolutePath;
    }

    public async Task StoreAudioFileAsync(byte[]? audioData, string id)
    {
        // Null audio is a no-op, so callers can pass an optional argument through unchanged.
        if (audioData == null)
        {
            return;
        }
        
        var outputPath = Application.Context.GetFileStreamPath(id).AbsolutePath;
        await File.WriteAllBytesAsync(outputPath, audioData);
    }

    public async Task<IList<ChatMessage>> StoreMessagesAsync(IEnumerable<ChatMessage> messages)
    {
        try
        {
            await _semaphoreSlim.WaitAsync();
            var storedMessages = GetStoredMessages();
            foreach (var message in messages)
            {
                // Deduplication checks Identifier against stored entries and those added earlier
                // in this loop, so the first copy wins and existing entries are never replaced.
                // Example: stored {a,b} plus input {b,c,c} gives {a,b,c}.
                if (!storedMessages.Any(cm => cm.Identifier == message.Identifier))
                {
                    storedMessages.Add(message);    
                }
                
            }
            Store(storedMessages);
            // The returned list has the same content that was just committed.
            return storedMessages;
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public async Task MarkAsReadAsync(IEnumerable<string> messageIds)
    {
        try
        {
            
            await _semaphoreSlim.WaitAsync();
            var storedMessages = GetStoredMessages();
            // Messages are matched when their Identifier appears anywhere in messageIds; the flags
            // are set on objects held in storedMessages, which is what Store writes.
            var messagesToUpdate = storedMessages.Where(cm => messageIds.Contains(cm.Identifier));
            // When nothing matches, the method returns before rewriting preferences, and the
            // finally block still releases the semaphore.
            if (messagesToUpdate == null || messagesToUpdate.Count() == 0)
            {
                return;
            }
        
            foreach (var chatMessage in messagesToUpdate)
            {
                chatMessage.Read = true;
            }
            Store(storedMessages);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public async Task MarkAllIncomingReadAsync()
    {
        try
        {
            await _semaphoreSlim.WaitAsync();
            var storedMessages = GetStoredMessages();
            // Only incoming unread messages change, so ReadTimeStamp on already-read messages is
            // kept. Unlike MarkAsReadAsync, the list is written even when nothing matched.
            var messagesToUpdate = storedMessages.Where(cm => !cm.Outgoing && !cm.Read);
            foreach (var chatMessage in messagesToUpdate)
            {
                chatMessage.ReadTimeStamp = DateTime.Now;
                chatMessage.Read = true;
            }
            Store(storedMessages);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public void CleanStoredMessages()
    {
        var pref = _contextPref.Edit();
        pref?.PutString(ApplicationStrings.ApplicationDispatchMessagesLog, string.Empty);
        pref?.Commit();
    }

    /// <summary>
    /// Every caller holds the semaphore, and Commit writes synchronously before it is released.
    /// </summary>
    private void Store(IList<ChatMessage> messages)
    {
        var pref = _contextPref.Edit();
        pref?.PutString(ApplicationStrings.ApplicationDispatchMessagesLog, JsonSerializer.Serialize(messages));
        pref?.Commit();
    }
    
}
