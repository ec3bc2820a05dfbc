namespace ObservatoryLib
{
    /// <summary>
    /// The stage at the root of a Viz or of an overlay. Added to a sync as a root item, it lays its
    /// whole tree out over the sync's pixel window each time the sync serializes it.
    /// </summary>
    public class ScreenPlatform : ScreenStage
    {
        public ScreenPlatform(string name = null) : base(name) { }

        /// <summary>
        /// Lays the tree out over the window, from its upper left at (0, 0).
        /// </summary>
        public override void Serialize()
        {
            lock (_Baton)
            {
                if (_Sync == null) return;
                var area = _Sync.GetWindowArea(WindowAreaType.VizOnly);
                LayoutAndSerialize(LayerAboveParent, area.Min, area.SideLengths);
            }
        }

    }
}
