/*
 * A scrolling text console of fixed display width and height. Each added line becomes a
 * MultilineScreenString sized to the display width, and the strings are stacked with the newest at
 * the bottom. A SpillConsole keeps strings whose heights total at most twice the display height
 * and drops the oldest beyond that. With a nonzero scroll duration, each new line starts the
 * content offset by its height, and a TargetChaser brings the offset back to zero, with
 * RefreshPlacements repositioning every string on each step. Synchronize advances the chaser and
 * keeps a stencil clipping to the display rectangle at the current location.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ScreenTextConsole : ScreenStage
    {
        private SpillConsole<MultilineScreenString> _Items;
        private double _FontSize;
        public readonly double DisplayHeight;
        public readonly double DisplayWidth;
        /// <summary>
        /// Records which strings are already children of this stage. The stored y is written once
        /// and never read in this class.
        /// </summary>
        Dictionary<MultilineScreenString, double> _Last = new Dictionary<MultilineScreenString, double>();
        TargetChaser _Scroller = new TargetChaser(0);

        public ScreenTextConsole(double fontSize, double displayWidth, double displayHeight, double scrollAnimationDurationSec = .25)
            : base()
                    
        {
            _FontSize = fontSize;
            DisplayWidth = displayWidth;
            DisplayHeight = displayHeight;
            // The height budget is twice the display height, for example 200 for a display 100
            // high.
            _Items = new SpillConsole<MultilineScreenString>(DisplayHeight*2);

            _Scroller.Duration = TimeSpan.FromSeconds(scrollAnimationDurationSec);
            this.SetMinSize(this.DisplayWidth, this.DisplayHeight);
        }

        public void AddLine(string line, TextJustification justify = TextJustification.Left)
        {
            this.DoAtSync(() =>
            {
                var str = new MultilineScreenString(line, DisplayWidth, _FontSize, null, null, false, justify);

                var height = str.TotalHeight;

                _Items.AddItem(str, height);

                // With no animation, the strings are placed right away at offset 0.
                if(_Scroller.Duration == TimeSpan.Zero)
                { 

                    RefreshPlacements(0);
                }
                else
                {

                    var oldValue = _Scroller.Current;

                    _Scroller.SetState(height + oldValue);
                    _Scroller.SetTarget(0, UpdateForScrollChaser, ScrollChaserComplete);
                }
            
            });
        }

        private void UpdateForScrollChaser(double obj)
        {
            RefreshPlacements(obj);
        }
        private void ScrollChaserComplete()
        {
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            base.WasAddedToSync(sync);
            
        }

        Vector2d _LastStencil = new Vector2d(-1, -1);
        public override void Synchronize()
        {
            lock (_Baton)
            {
                var loc = this.Location;

                // The stencil is rebuilt only when the location changes. The initial value (-1,
                // -1) makes the first sync build it.
                if(this._LastStencil != loc)
                { 
                    _LastStencil = loc;
                    base.SetStencil(_Sync.View.Camera.MakeStencil(RectangularArea.FromMinAndSize(loc.X, loc.Y, DisplayWidth, DisplayHeight)));
                }


                base.Synchronize();
                // Advancing the chaser here on each sync moves the animation along while it is not
                // complete.
                if (!_Scroller.IsComplete())
                    _Scroller.TryAdvanceTowardTarget();

                OnSourceUpdatedInternally();
            }
        }

        private void RefreshPlacements(double y0)
        {
            this.DoAtSync(() =>
            {
                var items = _Items.AllItems();

                // These are strings the SpillConsole has dropped that are still children of this
                // stage.
                var removed = _Last.Keys.Except(items).ToArray();

                // Starting from the bottom of the display plus the offset, each string, newest
                // first, is placed with its bottom at yBase. For example, with height 100 and y0
                // 0, a newest string 20 high sits at 80 and the next, 30 high, at 50. With y0 20,
                // the newest string sits at 100, below the display, where the stencil clips it.
                double yBase = y0 + this.DisplayHeight;
                
                foreach (var i in Enumerable.Reverse(items))
                {
                    var height = i.TotalHeight;

                    var yPos = yBase - height;

                    if (!_Last.ContainsKey(i))
                    {
                        _Last.Add(i, yPos);

                        this.PlaceChildLiteral(i, new Vector2d(0, yPos), AlignmentType.Low, AlignmentType.Low, 0, false);
                    }
                    else
                    {
                        this.UpdatePlacement(i, Placement.Literal(new Vector2d(0, yPos), AlignmentType.Low, AlignmentType.Low));
                    }
                    
                    yBase -= height;
                }
                
                // Dropped strings are removed only after the remaining ones have been placed, and
                // they are also removed from _Last so that a later re-add counts as new.
                foreach (var i in removed)
                {
                    this.RemoveScreenChild(i);
                    _Last.Remove(i);
                }

                var loc = this.Location;

                // The stencil is also reset on every refresh, using the location at that moment.
                base.SetStencil(_Sync.View.Camera.MakeStencil(RectangularArea.FromMinAndSize(loc.X, loc.Y, DisplayWidth, DisplayHeight)));

            });
        }
        
    }
}
