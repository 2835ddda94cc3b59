/*
 * Holds the order detail screen's data in an AndroidX ViewModel, so the values outlive
 * configuration changes while the screen reads and writes these properties directly.
 */
using Android.OS;
using AndroidX.Lifecycle;
using Pilot.Logic.Models;
using Plugin.AudioRecorder;
using Pilot.Services;
using SupportActionBar = AndroidX.AppCompat.App.ActionBar;
using System.Collections.Generic;
using IList = System.Collections.IList;

namespace Pilot
{
    public class CurrentOrderDetailViewModel : ViewModel
    {
        public ApplicationState State { get; set; }

        private HashSet<string> _messagesSet = null;

        public HashSet<string> MessagesSet
        {
            get
            {
                // The set is created on first read, so callers never get null and never have to
                // create it themselves.
                return _messagesSet ?? (_messagesSet = new HashSet<string>());
            }
        }

        public SignalRClient Client { get; set; }
        public bool ActionBarHidden { get; set; }
        public SavedOrder CurrentSavedOrder { get; set; }
        public DispatchMessagesStore MessagesStore { get; set; }
        public IList<ChatMessage> Messages { get; set; }
        public bool IsPreviousOrder { get; set; }
        public bool AskedForClientContact { get; set; } = false;
        public short CurrentUnreadMessagesCount { get; set; }
        public short CurrentNotificationCycle { get; set; }

    }
}
