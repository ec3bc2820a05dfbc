/*
 * Draws a breadcrumb navigation menu on a platform. _SelectedStack is the path of opened
 * expanders, shown as a row of headers along the top with a joined name label beneath;
 * _AvailableOptions are the headers listed vertically below it, or, when the last opened item is a
 * leaf, its control body is shown instead. Clicking an unopened header pushes it and lists its
 * children; clicking an opened one pops back to it. _AllKnownExpanders maps each shown header
 * canvas to its expander so clicks resolve, and handlers are wired and unwired in step with adding
 * and removing headers. The root level loads once the platform joins a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class InteractionMenu : ScreenPlatform, IInteractionMenu
    {
        private MainMenu _MainMenu;
        public static Vector2d HeaderButtonSize => _HeaderButtonSize;
        public static Vector2d IconSize => _IconSize;

        /// <summary>
        /// A 40-pixel header plus 6 pixels gives the 46-pixel step used for both the breadcrumb row
        /// and the option column.
        /// </summary>
        private static Vector2d _HeaderButtonSize = new Vector2d(40, 40);
        private static Vector2d _IconSize = new Vector2d(32, 32);

        private static double _HighlightBuffer = 3;
        private static Color _BackColor = Colors.Blue;
        private static Color _BackColorLite = Colors.Blue.Brighten(0.8);
        private static double _HeaderSpacing = 10;
        private static Vector2d _DefaultLocation = new Vector2d(5, 5);

        /// <summary>
        /// Displays menus on top of a platform that allows navigation.
        /// </summary>
        public InteractionMenu()
        {
            _MainMenu = new MainMenu();
            _NavLabel = new ScreenString("", 16, false, null, Colors.White);
            _HoverLabel = new ScreenString("", 16, false, null, Colors.White);
            _SelectedStack = new Stack<ExpanderButton>();
            _AvailableOptions = new List<ExpanderButton>();
            // Keyed by header canvas; Dictionary.Add throws if the same header is registered
            // twice.
            _AllKnownExpanders = new Dictionary<ScreenCanvas, ExpanderButton>();
            AddScreenChild(_NavLabel);
            AddScreenChild(_HoverLabel);
            _HoverLabel.IsVisible = false;
        }

        /// <summary>
        /// Use this to create a new "index zero" tab.
        /// </summary>
        public void AddTopLevelMenu(ExpanderButton item)
        {
            DoAtSync(() =>
            {
                _MainMenu.AddItem(item);
                // Null reloads the root level while nothing is opened, so a newly added top-level menu appears at once.
                if (!_SelectedStack.Any())
                    PromoteSubItem(null);
                UpdateChildPlacements();
            });
        }

        private void Header_Click(ScreenClickEventArgs args)
        {
            DoAtSync(() =>
            {
                // Only headers that were wired through AddAvailableOptions or kept on the stack are
                // registered; other sources would throw.
                ExpanderButton thisExpander = _AllKnownExpanders[args.Source];
                var hasBeenLinked = _SelectedStack.Contains(thisExpander);
                if (hasBeenLinked)
                {
                    //check for deleting the item and then "promoting" it (pointless).
                    if (_SelectedStack.Count == 1 && _SelectedStack.Peek() == thisExpander)
                        thisExpander = null;
                }


                if (hasBeenLinked)
                {
                    UnpromoteToItem(thisExpander);
                }
                else
                {
                    PromoteSubItem(thisExpander);
                }
                UpdateChildPlacements();
                _HoverLabel.ReplaceText("");
                UpdatePlacement(_HoverLabel, Placement.Literal(new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low));

            });
        }

        /// <summary>
        /// Pops down to and including exp, unwiring and removing each header above it; exp's own
        /// header stays registered and on screen because the loop breaks first. Example: stack Main
        /// &gt; Colors &gt; Range, clicking Colors removes Range, then Colors is pushed back and
        /// its children listed.
        /// </summary>
        private void UnpromoteToItem(ExpanderButton exp)
        {
            ExpanderButton popped = null;
            while (_SelectedStack.Any())
            {
                popped = _SelectedStack.Pop();
                if (popped == exp)
                    break;
                _AllKnownExpanders.Remove(popped.Header);
                popped.Header.Click -= Header_Click;
                RemoveChild(popped.Header);
            }
            // Any leaf body is dropped before the new level is built.
            if (_Control != null)
            {
                RemoveChild(_Control);
                _Control = null;
            }
            PromoteSubItem(exp);
        }

        /// <summary>
        /// exp leaves _AvailableOptions before the loop, so its header, click handler and
        /// dictionary entry survive as a breadcrumb while the other options are unwired and
        /// removed. Then null lists the main menu, a non-leaf lists its children, and a leaf shows
        /// its body.
        /// </summary>
        private void PromoteSubItem(ExpanderButton exp)
        {
            if (exp != null)
            {
                _SelectedStack.Push(exp);
                _AvailableOptions.Remove(exp);
            }
            foreach (var item in _AvailableOptions)
            {
                _AllKnownExpanders.Remove(item.Header);
                item.Header.Click -= Header_Click;
                item.MouseOver -= Header_MouseOver;
                item.MouseLeave -= Header_MouseLeave;
                RemoveChild(item.Header);
            }
            _AvailableOptions.Clear();
            if (exp == null)
            {
                AddAvailableOptions(new List<ExpanderButton>() { _MainMenu });
            }
            else if (!exp.IsLeaf)
            {
                AddAvailableOptions(exp.SubItems());
            }
            else
            {
                _Control = exp.MakeControlBody();
                AddScreenChild(_Control);
            }
        }

        private void AddAvailableOptions(List<ExpanderButton> items)
        {
            foreach (var item in items)
            {
                _AvailableOptions.Add(item);
                // An expander already present as a breadcrumb is not relisted, since this Add
                // would throw on its header.
                _AllKnownExpanders.Add(item.Header, item);
                AddScreenChild(item.Header);
                item.Header.Click += Header_Click;
                item.MouseOver += Header_MouseOver;
                item.MouseLeave += Header_MouseLeave;
            }

            // Listing options always drops a leaf body, so a list and a body are never shown
            // together.
            if (_Control != null)
            {
                RemoveChild(_Control);
                _Control = null;
            }
        }

        private void Header_MouseOver(ExpanderButton item)
        {
            DoAtSync(() =>
            {
                // Breadcrumbs get no hover text; their names already appear in the nav label.
                if (_SelectedStack.Contains(item))
                    return;
                // Puts the label 12 pixels right of the icon and centred on it: with a 32-pixel
                // icon that is the header offset plus (44, 16).
                var location = _Placements[item.Header].PixelOffset + new Vector2d(IconSize.X + 12, IconSize.Y * 0.5);
                _HoverLabel.ReplaceText(item.HoverText);
                UpdatePlacement(_HoverLabel, Placement.Literal(location, AlignmentType.Low, AlignmentType.Center));
            });
        }

        private void Header_MouseLeave(ExpanderButton item)
        {
            DoAtSync(() =>
            {
                _HoverLabel.ReplaceText("");
                // Emptying and parking the label at the origin is how it is hidden; IsVisible
                // stays false from the constructor.
                UpdatePlacement(_HoverLabel, Placement.Literal(new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low));
            });
        }

        private Dictionary<ScreenCanvas, ExpanderButton> _AllKnownExpanders;
        private ScreenString _NavLabel;
        private ScreenString _HoverLabel;
        private Stack<ExpanderButton> _SelectedStack;
        private List<ExpanderButton> _AvailableOptions;
        private ScreenBase _Control;

        private void UpdateChildPlacements()
        {
            DoAtSync(() =>
            {
                UpdateHeaderPlacements();
                if (_Control != null)
                {
                    UpdateSubItemPlacements(_Control);
                }
                else
                {
                    var items = _AvailableOptions.Select(i => i.Header).ToArray();
                    UpdateSubItemPlacements(items);
                }
            });
        }
        private void UpdateHeaderPlacements()
        {
            var sep = _HeaderButtonSize.X + 6;
            // Stack enumerates top first, so reversing puts the root leftmost: stack Main, Colors
            // places Main at x=0 and Colors at x=46.
            var inReverse = _SelectedStack.ToList();
            inReverse.Reverse();
            var loc = new Vector2d(0, 0);
            foreach (var item in inReverse)
            {
                var place = Placement.Literal(loc, AlignmentType.Low, AlignmentType.Low);
                loc += new Vector2d(sep, 0);
                UpdatePlacement(item.Header, place);
            }
            var hoverLabels = _SelectedStack.Select(i => i.HoverText).ToArray();
            Array.Reverse(hoverLabels);
            _NavLabel.ReplaceText(MakeHoverLabel(hoverLabels));
            // The joined path sits just under the header row, at y=43.
            UpdatePlacement(_NavLabel, Placement.Literal(new Vector2d(3, _HeaderButtonSize.Y + 3), AlignmentType.Low, AlignmentType.Low));
        }

        private void UpdateSubItemPlacements(params ScreenBase[] items)
        {
            var height = _HeaderButtonSize.Y + 6;
            var loc = new Vector2d(0, 0);
            // Below breadcrumbs the list starts at y=62, else at 0; three options then sit at 62,
            // 108 and 154.
            if (_SelectedStack.Any())
                loc.Y = _HeaderButtonSize.Y + 22;
            foreach (var item in items)
            {
                var place = Placement.Literal(loc, AlignmentType.Low, AlignmentType.Low);
                loc += new Vector2d(0, height);
                UpdatePlacement(item, place);
            }
        }

        /// <summary>
        /// Joins with " &gt; " and trims the trailing separator: ["Main Menu", "Color settings"]
        /// gives "Main Menu &gt; Color settings"; an empty array gives "".
        /// </summary>
        private static string MakeHoverLabel(string[] labels)
        {
            var name = "";
            foreach (var i in labels)
            {
                name += i + " > ";
            }
            if (labels.Length > 0)
                name = name.Substring(0, name.Length - 3);
            return name;
        }
        private Vector2d HoverTextLocation()
        {
            return new Vector2d(100, 0);
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // The root level is loaded under _Baton once the platform is attached, before any
                // header can be clicked.
                PromoteSubItem(null);
            }
        }
    }
}
