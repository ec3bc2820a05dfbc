using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// The "Viewing" entry of a plot's interaction menu: one icon button per viewing action,
    /// partner actions side by side (Pan | fine Pan, Zoom in | Zoom out...). Hovering a paired
    /// button shows what the action does and its shortcut. Actions that run in one go (reset,
    /// quarter turns, projections...) form the upper group and run when clicked; the mouse modes
    /// (drag to pan, rotate, zoom...) form the lower group, where clicking a button locks that
    /// mode onto the plain left button until it is clicked again or a key is pressed.
    /// </summary>
    public class ViewingMenu : ExpanderButton
    {
        private readonly ScreenStackPanel _Panel = new ScreenStackPanel("screenstackpanel",
            AlignmentType.Low, AlignmentType.Stretch);

        public ViewingMenu(List<UserActionBase> actions) : base(ObsResourceType.Pan, "Viewing", true)
        {
            var commits = actions.OfType<UserAction>().ToList();
            // Everything that needs mouse (or key) input to run is a mode to lock, drags above all.
            var modes = actions.Where(i => !(i is UserAction)).ToList();
            if (commits.Count > 0)
            {
                _Panel.AddToStack(new CommitActionButtonGroup(commits));
            }
            if (modes.Count > 0)
            {
                _Panel.AddToStack(new MouseDragActionButtonGroup(modes));
            }
        }

        public override List<ExpanderButton> SubItems() => new List<ExpanderButton>();

        /// <summary>
        /// The panel built in the constructor, reused each time the entry is opened, so a locked
        /// mode still shows as locked.
        /// </summary>
        public override ScreenBase MakeControlBody() => _Panel;
    }
}
