// Stand-in of the device: Android.Views.Animations — animations from Resources/anim that end after their duration (AnimationEnd fires).
using System;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        private int _generation;

        public Animation()
        {
        }

        /// <summary>
        /// A new Animation lasts 300 ms here, where Android's default duration is 0.
        /// </summary>
        public long Duration { get; set; } = 300;
        internal string Name { get; set; }
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        /// <summary>Runs on the view: AnimationStart on the next frame, AnimationEnd after the duration.</summary>
        internal void Start(View view)
        {
            var generation = ++_generation;
            HasStarted = false;
            HasEnded = false;
            StandIn.Device.Post(() =>
            {
                if (generation != _generation) return;
                HasStarted = true;
                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            });
            StandIn.Device.PostDelayed(() =>
            {
                if (generation != _generation) return;
                HasEnded = true;
                if (view.Animation == this) view.ClearAnimationQuietly();
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
            }, Math.Max(1, Duration));
        }

        public void Cancel()
        {
            if (HasStarted && !HasEnded)
            {
                HasEnded = true;
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
            }
            _generation++;
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public static class AnimationUtils
    {
        /// <summary>An animation from Resources/anim/&lt;name&gt;.xml; its duration is the longest android:duration (plus startOffset) in the file, 300 ms when none.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var entry = ResourceTable.Lookup(id);
            if (entry is null || (entry.Value.Kind != "animation" && entry.Value.Kind != "anim"))
                throw new Resources.NotFoundException($"Resource ID #0x{id:x}");
            var doc = ResourceTable.LoadXml(id, entry.Value.Kind);
            long duration = 0;
            foreach (var el in doc.Root?.DescendantsAndSelf() ?? Enumerable.Empty<System.Xml.Linq.XElement>())
            {
                long d = Read(el, "duration"), offset = Read(el, "startOffset");
                duration = Math.Max(duration, d + offset);
            }
            // The result is always a plain Animation here, where Android returns the subclass the
            // root tag names, such as AnimationSet for set or AlphaAnimation for alpha.
            return new Animation { Duration = duration > 0 ? duration : 300, Name = entry.Value.Name };
        }

        private static long Read(System.Xml.Linq.XElement el, string name)
        {
            var value = el.Attribute(ResourceTable.AndroidNs + name)?.Value;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        internal void ClearAnimationQuietly() => Animation = null;
    }
}
