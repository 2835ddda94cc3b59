// Stand-in of the device: Android.Views.ViewPropertyAnimator — moves a view to its target (at once for duration 0, else after the duration) and runs the end action.
using System;

namespace Android.Views
{
    /// <summary>
    /// Targets are set in one step when the duration ends, unlike Android, which moves them frame
    /// by frame and starts without Start; a later Start here drops every pending target, not only
    /// those it sets again.
    /// </summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private float? _x, _alpha, _translationX;
        private long _duration = 300;
        private Java.Lang.IRunnable _endAction;
        private int _generation;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator X(float value) { _x = value; return this; }
        public ViewPropertyAnimator TranslationX(float value) { _translationX = value; return this; }
        public ViewPropertyAnimator Alpha(float value) { _alpha = value; return this; }
        public ViewPropertyAnimator SetDuration(long duration)
        {
            if (duration < 0) throw new Java.Lang.IllegalArgumentException("Animators cannot have negative duration: " + duration);
            _duration = duration;
            return this;
        }
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { _endAction = runnable; return this; }

        /// <summary>Starts the animation now; a later Start on the same view takes over (the earlier end action does not run).</summary>
        public void Start()
        {
            var (x, tx, alpha, end, duration) = (_x, _translationX, _alpha, _endAction, _duration);
            _x = _translationX = _alpha = null;
            _endAction = null;
            var generation = ++_generation;
            void Finish()
            {
                if (generation != _generation) return;
                if (x.HasValue) _view.SetX(x.Value);
                if (tx.HasValue) _view.TranslationX = tx.Value;
                if (alpha.HasValue) _view.Alpha = alpha.Value;
                end?.Run();
            }
            if (duration == 0 && end == null) Finish();
            else if (duration == 0)
            {
                if (x.HasValue) _view.SetX(x.Value);
                if (tx.HasValue) _view.TranslationX = tx.Value;
                if (alpha.HasValue) _view.Alpha = alpha.Value;
                x = tx = alpha = null;
                StandIn.Device.Post(Finish);
            }
            else StandIn.Device.PostDelayed(Finish, duration);
        }

        public void Cancel() => _generation++;
    }
}
