/*
 * Shows a label that stays fully visible for HoldSeconds after it is added to a sync or reset. It
 * then fades its fore and back colors to transparent over FadeSeconds and hides itself. A one-shot
 * timer ends the hold and queues StartFading onto the sync. From then on, each Synchronize pass
 * sets the alpha from the elapsed fade time. Reset restores the text, the visibility and the
 * pre-fade colors, and restarts the hold.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ScreenFadingLabel : ScreenLabel
    {
        public readonly double HoldSeconds;
        public readonly double FadeSeconds;

        private ITimer _HoldTimer;
        Stopwatch _SinceFadeStart = new Stopwatch();

        public enum FadeState { NotStarted, Holding, Fading, Gone }
        public FadeState State { get; private set; }
        public event Action FadedAway;
        public event Action StartedFading;

        public ScreenFadingLabel(string text, double holdSeconds=1, double fadeSeconds=1, 
            double fontSize = ScreenString.DefaultFontSize, bool selectable = false,
            bool isTransparent = false, bool textIsVertical = false,
            Color? foreColor = null, Color? backColor = null, CharPool pool = null) 
            : base(text, fontSize, selectable, isTransparent, textIsVertical, foreColor, 
                backColor.HasValue? backColor:Colors.White, pool)
        {
            HoldSeconds = holdSeconds;
            FadeSeconds = fadeSeconds;
            State = FadeState.NotStarted;
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            base.WasAddedToSync(sync);
            StartTimerDuringSync();
        }

        public void Reset(string text)
        {
            DoAtSync(() => 
            {
                IsVisible = true;
                // A null text is treated as empty.
                if(text is null)
                {
                    text = "";
                }
                if (text != this.Text)
                {
                    ReplaceText(text);
                }
                StartTimerDuringSync();
                // Colors are restored only after a fade has captured them. Before that the
                // original fields are unset, and the current colors are still the originals.
                if (_StartedFadingAtLeastOnce)
                {
                    UpdateForeColor(_OriginalForeColor);
                    UpdateBackColor(_OriginalBackColor);
                }
            });
        }

        void StartTimerDuringSync()
        {
            // The earlier timer is stopped and disposed, so a reset during the hold leaves only
            // the new timer able to start the fade.
            if (_HoldTimer != null)
            {
                _HoldTimer.Stop();
                _HoldTimer.Dispose();
            }
            _HoldTimer = new ObsTimer();
            _HoldTimer.SetInterval(HoldSeconds * 1000);
            // The timer fires once, after HoldSeconds; for example, 1.5 seconds becomes a 1500 ms
            // interval.
            _HoldTimer.AutoReset = false;
            _HoldTimer.Elapsed += StartFading;
            _HoldTimer.Start();
            State = FadeState.Holding;
        }

        public override void RemoveFromSync()
        {
            lock (this._Baton)
            {
                base.RemoveFromSync();
                if (_HoldTimer != null)
                {
                    _HoldTimer.Dispose();
                    _HoldTimer = null;
                }
                if(_SinceFadeStart != null)
                {
                    _SinceFadeStart.Stop();
                }
            }
        }


        /// <summary>
        /// These are the colors captured when fading starts. Each frame's alpha comes from them
        /// rather than from the already faded current colors.
        /// </summary>
        Color _OriginalForeColor;
        Color _OriginalBackColor;
        bool _StartedFadingAtLeastOnce;
        public override void Synchronize()
        {
            base.Synchronize();

            if (State == FadeState.Fading)
            {
                var since = _SinceFadeStart.Elapsed.TotalSeconds;
                // This is the fraction of the fade that is done, capped at 1. With FadeSeconds 2
                // and 0.5 s elapsed, the fraction is 0.25 and the alpha is set to 0.75.
                var sinceClampedFrac = Math.Min(1, since / FadeSeconds);

                var newForeColor = _OriginalForeColor.WithAlpha(1-sinceClampedFrac);
                var newBackColor = _OriginalBackColor.WithAlpha(1-sinceClampedFrac);

                UpdateForeColor(newForeColor);
                UpdateBackColor(newBackColor);

                // Math.Min guarantees the exact value 1 once the elapsed time reaches FadeSeconds,
                // and that value ends the fade.
                if(sinceClampedFrac == 1)
                {
                    State = FadeState.Gone;
                    IsVisible = false;
                    FadedAway?.Invoke();
                }

                // This runs on every fading pass so the changed colors get redrawn.
                OnSourceUpdatedInternally();
            }
        }

        private void StartFading()
        {
            // The timer calls this method, so the switch to Fading is queued onto the sync. The
            // colors are captured there as they stand when the fade starts.
            DoAtSync(() =>
            {
                State = FadeState.Fading;
                _OriginalForeColor = ForeColor;
                _OriginalBackColor = BackColor;
                _StartedFadingAtLeastOnce = true;
                _SinceFadeStart.Restart();
                StartedFading?.Invoke();
            });
        }
    }
}
