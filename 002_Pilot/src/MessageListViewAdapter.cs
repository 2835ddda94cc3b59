/*
 * Adapts a list of chat messages into rows for an Android list view, choosing one of four row
 * layouts from each message's direction and special flag and raising events when a row's audio
 * indicator or special area is tapped. The adapter holds the caller's own list by reference, so
 * Add, Init, InitOrderMessages and Clear change that list and then call NotifyDataSetChanged to
 * redraw. The activity's state decides what is shown. Count reports a single row until the state
 * is registered, and GetView returns an empty placeholder row when the activity is not activated
 * or has been deactivated. Init also drops read "Dispecerat" messages once their peek window has
 * passed.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ImageView;
using Pilot.Logic.Models;

namespace Pilot
{
    public class MessageListViewAdapter : BaseAdapter<ChatMessage>
    {
        /// <summary>
        /// Empty default handlers let these events be raised without a null check even when nothing
        /// has subscribed.
        /// </summary>
        public event EventHandler<string> OnPlayButtonClick = (a, b) => { };
        public event EventHandler OnSpecialActionClick = (a, b) => { };

        readonly MainActivity _mainActivity;
        /// <summary>
        /// This is the same list instance passed to the constructor, not a copy, so changes made
        /// here and by the caller are seen by both.
        /// </summary>
        readonly List<ChatMessage> _chatMessagesStore;

        public MessageListViewAdapter(MainActivity mainActivity, List<ChatMessage> messages)
        {
            _mainActivity = mainActivity;
            _chatMessagesStore = messages;
        }

        /// <summary>
        /// Ids are plain positions, so an item's id changes whenever rows are inserted or removed
        /// before it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // In this state every row is the placeholder and the message store is never indexed.
            if (!_mainActivity.State.IsActivated || _mainActivity.State.IsDeactivated)
            {
                return LayoutInflater.From(_mainActivity).Inflate(Resource.Layout.message_empty, null, false);
            }

            var message = _chatMessagesStore[position];

            // Outgoing special uses message_right_special, outgoing plain uses message_outgoing,
            // incoming special uses message_left_special, and incoming plain uses
            // message_incoming.
            var messageLayoutId = message.Outgoing ?
                                  (message.Special ?
                                   Resource.Layout.message_right_special :
                                   Resource.Layout.message_outgoing) :
                                  (message.Special ?
                                   Resource.Layout.message_left_special :
                                   Resource.Layout.message_incoming);

            // convertView is ignored, so each call inflates a fresh row, and the click handlers
            // below are attached to a new view each time.
            var messageRow = LayoutInflater.From(_mainActivity).Inflate(messageLayoutId, null, false);

            // specialLayout is only touched for incoming special rows and contentTextView is used
            // without a null check, while the other views are optional per layout.
            var specialLayout = messageRow.FindViewById<LinearLayout>(Resource.Id.specialLayout);
            var authorTextView = messageRow.FindViewById<TextView>(Resource.Id.authorTextView);
            var contentTextView = messageRow.FindViewById<TextView>(Resource.Id.contentTextView);
            var audioIndicator = messageRow.FindViewById<ShapeableImageView>(Resource.Id.audioImageViewId);
            var readCheckmarkView = messageRow.FindViewById<ImageView>(Resource.Id.readCheckmarkViewId);
            var dateTextView = messageRow.FindViewById<TextView>(Resource.Id.dateTextView);

            if (!message.Outgoing && message.Special)
            {
                specialLayout.Click += (sender, e) => OnSpecialActionClick(this, e);
            }

            contentTextView.Text = message.Content;

            if (audioIndicator != null)
            {
                // An incoming special message shows the indicator even without audio, but the play
                // handler is attached only when the message has audio.
                audioIndicator.Visibility = message.HasAudio || (!message.Outgoing && message.Special) ? ViewStates.Visible : ViewStates.Gone;
                if (message.HasAudio) audioIndicator.Click += (sender, e) => OnPlayButtonClick(this, message.Identifier);
            }

            if (authorTextView != null)
            {
                authorTextView.Text = message.Author;
            }

            if (dateTextView != null)
            {
                // Day-month and 24-hour time without a year, e.g. 5 March at 14:07 becomes "05-03
                // 14:07".
                dateTextView.Text = message.TimeStamp.ToString("dd-MM HH:mm");
            }

            if (readCheckmarkView != null)
            {
                // The checkmark is only ever made visible here, so an unread message keeps
                // whatever visibility the layout declares.
                if (message.Read)
                {
                    readCheckmarkView.Visibility = ViewStates.Visible;
                }
            }

            return messageRow;
        }

        public override int Count
        {
            get
            {
                // Until registration the list reports exactly one row, however many messages are
                // stored.
                if (!_mainActivity.State.IsRegistered)
                {
                    return 1;
                }

                return _chatMessagesStore.Count;
            }
        }

        public override ChatMessage this[int position] => _chatMessagesStore[position];

        public void Add(ChatMessage chatMessage)
        {
            _chatMessagesStore.Add(chatMessage);
            NotifyDataSetChanged();
        }

        public void Init(IEnumerable<ChatMessage> chatMessages)
        {
            _chatMessagesStore.Clear();

            foreach (var chatMessage in chatMessages)
            {
                // A message is skipped only when a peek window is set, its author is exactly
                // "Dispecerat" and it is marked read.
                if (_mainActivity.State.TimeSpanPeekDispatchMessagesAfterReading.HasValue && chatMessage.Author == "Dispecerat" && chatMessage.Read)
                {
                    var readTime = chatMessage.ReadTimeStamp;

                    // With a 10-minute window and a read time of 12:00, the message is kept before
                    // 12:10 and skipped from 12:10 on, compared against local DateTime.Now.
                    if (readTime.Add(_mainActivity.State.TimeSpanPeekDispatchMessagesAfterReading.Value) <= DateTime.Now)
                    {
                        continue;
                    }
                }

                _chatMessagesStore.Add(chatMessage);
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Unlike Init, this copies every message with no peek-window filtering.
        /// </summary>
        public void InitOrderMessages(IEnumerable<ChatMessage> chatMessages)
        {
            _chatMessagesStore.Clear();

            foreach (var chatMessage in chatMessages)
            {
                _chatMessagesStore.Add(chatMessage);
            }
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _chatMessagesStore.Clear();
            NotifyDataSetChanged();
        }
    }
}
