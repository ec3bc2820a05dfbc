using System;
namespace ObservatoryLib
{
    /// <summary>
    /// Ways to display and compute statistics about a set of points.
    /// Provides both the button interface and sets up the core logic.
    /// </summary>
    public abstract class StatsBox : ScreenPlatform
    {
        #region INITIAL SETUP

        protected ScreenCanvas _ExpandedCanvas;
        protected ScreenStage _ExpandedStage;

        protected ScreenLabel _Header;
        protected ScreenLabel _ExpandBtn;
        protected ScreenStackPanel _IconRow;

        protected ScreenStage _MainStage;

        protected ScreenButton _ClearBtn;

        protected bool _Showing;

        protected readonly double _FontSize;
        protected readonly double _Scale;

        protected Vector2d _OffsetExpand => new Vector2d(20, 44) * _Scale;

        public StatsBox(double fontSize)
        {
            _FontSize = fontSize;
            // Scale is relative to a 16-point font, so a font size of 24 gives 1.5 and the expand
            // offset becomes (30, 66).
            _Scale = fontSize / 16;

            _ClearBtn = new ScreenButton("Clear", fontSize);

            // Expanded Fields setup
            _ExpandedStage = new ScreenStage(null);
            _ExpandedCanvas = new ScreenCanvas(_ExpandedStage, ScreenBorder.DefaultDarkBorder("background default"), "canvas");

            _Header = new ScreenLabel("Stats", fontSize);
            _ExpandBtn = new ScreenLabel("+", fontSize * 2);

            _IconRow = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Center);
            _IconRow.IsHorizontal = true;
            _IconRow.AddToStack(_Header, _ExpandBtn);
            // Starts collapsed, so the expand label stands in for the icon row's mouse handling;
            // Expand swaps this back to null when opened.
            _IconRow.SetIsMouseAliveProxy(_ExpandBtn, null);

            _ExpandBtn.Click += _Icon_Click;

            // general setup
            _MainStage = new ScreenStage(null);

            _MainStage.PlaceChildLiteral(_IconRow, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);

            // Placed before Expand(false) so that a later ShowHide or placement update finds the
            // main stage already on screen.
            PlaceChild(_MainStage, Settings.Placement);

            // _Showing is still false here, so this call returns early inside the sync block and
            // only the default "+" text and hidden canvas stay in effect.
            Expand(false);

            _ClearBtn.Click += clearBtn_Click;
        }

        #endregion INITIAL SETUP

        #region EVENTS

        public event Action ClearSelection;

        private void clearBtn_Click(ScreenClickEventArgs obj)
        {
            // Subscribers are told before the filters are reset, so they can still read the filter
            // state if they need it.
            ClearSelection?.Invoke();
            ClearFilters();
        }

        private void _Icon_Click(ScreenClickEventArgs obj)
        {
            Expand(!_Showing);
        }

        #endregion EVENTS

        #region  PUBLIC FUNCTIONS

        /// <summary>
        /// The settings of the box.
        /// Set via computer or user request.
        /// </summary>
        public StatBoxSettings Settings = StatBoxSettings.Default();

        /// <summary>
        /// Hides the element on screen but does not remove the filter.
        /// </summary>
        public void ShowHide(bool show)
        {
            DoAtSync(() => {
                // Hide is recorded even when the stage is already in the requested state, so the
                // setting always matches the last request.
                Settings.Hide = !show;

                if (show)
                {
                    if (!ContainsChild(_MainStage))
                        PlaceChild(_MainStage, Settings.Placement);
                }
                else if (ContainsChild(_MainStage))
                    RemoveScreenChild(_MainStage);
            });
        }

        /// <summary>
        /// Shows the expanded view of the canvas.
        /// </summary>
        public void Expand(bool show)
        {
            // if hidden, show the stat box
            if (Settings.Hide & show)
                ShowHide(show);

            DoAtSync(() => {
                // Repeated requests for the current state do nothing, which keeps the toggle text
                // and the canvas placement from being redone.
                if (_Showing == show)
                    return;

                _Showing = show;
                _ExpandBtn.ReplaceText(show ? " - " : " + ");

                _ExpandedCanvas.IsVisible = _Showing;

                // The expanded canvas is placed only the first time it is shown; after that it is
                // only made visible or hidden.
                if (_Showing && !_MainStage.ContainsChild(_ExpandedCanvas))
                    _MainStage.PlaceChildLiteral(_ExpandedCanvas, _OffsetExpand, AlignmentType.Low, AlignmentType.Low, 0);

                _IconRow.SetIsMouseAliveProxy(_Showing ? null : _ExpandBtn, null);

                // update
                UpdateExpandedStage();
            });
        }

        /// <summary>
        /// Updates the placement of the StatsBox Main Stage.
        /// Should be only called from the user, not a subclass
        /// </summary>
        public void UpdateStatsBoxPlacement(Placement placement)
        {
            DoAtSync(() => {
                // The placement is stored even while hidden, so ShowHide(true) later uses the
                // newest placement.
                Settings.Placement = placement;

                if (ContainsChild(_MainStage))
                    UpdatePlacement(_MainStage, placement);
            });
        }

        #endregion PUBLIC FUNCTIONS

        #region Helper Abstract Functions

        /// <summary>
        /// Clears any of the active filters
        /// or resets to null pointers.
        /// </summary>
        protected abstract void ClearFilters();

        /// <summary>
        /// Updates the expanded to accomidate changes
        /// </summary>
        protected abstract void UpdateExpandedStage();

        #endregion Helper Abstract Functions

        /// <summary>
        /// Tells subscribers that the filter has been updated
        /// </summary>
        public event Action FilterUpdated;
        protected void OnFilterUpdated()
        { if (FilterUpdated != null) FilterUpdated(); }
    }
}
