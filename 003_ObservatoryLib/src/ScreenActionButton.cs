/*
 * Builds a bordered, stacked panel of icon buttons from a list of user actions. Actions whose
 * icons form a pair in a fixed icon table become side-by-side ActionButtonPair stages, and all
 * other actions become single buttons. Every button is kept in _Buttons, and every click reaches
 * the abstract ActionClicked. CommitActionButtonGroup answers a click by activating the action.
 * MouseDragActionButtonGroup treats its buttons as a toggle set driven by each action's key
 * guarantee and border colour, and any key press clears it. ActionButtonPair places its two
 * buttons and shows description and shortcut labels to the right while the mouse hovers over one
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Subclasses decide what a click means; this class only lays out the buttons and routes their
    /// clicks.
    /// </summary>
    public abstract class ActionButtonGroup<T> : ScreenCanvas where T : UserActionBase
    {
        protected abstract void ActionClicked(ActionIconButton<T> button);

        private ScreenStackPanel _MainPanel = new ScreenStackPanel("screenstackpanel",
            AlignmentType.Low, AlignmentType.Stretch);
        /// <summary>
        /// Holds every button created, paired or unpaired, in stack order;
        /// MouseDragActionButtonGroup walks it to switch buttons off.
        /// </summary>
        protected List<ActionIconButton<T>> _Buttons = new List<ActionIconButton<T>>();
            
        public ActionButtonGroup(List<T> actions) : base(null, null, "canvas")
        {
            // Make copies as we are going to intentionally modify entries.
            actions = actions.ToList();

            // Go through and make them all into pairs.
            // This will basically sort the user actions into a specific order.
            while (actions.Count > 0)
            {
                // Go through the actions in order
                var actI = actions[0];
                // The head is removed before the partner search, so an action can never match
                // itself; each pass consumes one or two entries, so the loop ends.
                actions.Remove(actI);

                // Get the corresponding icon for the matching action.
                MenuIcon? iconP = Partner(actI.MenuInfo.Icon);
                // Partner returns null when the icon is in neither column of the table or when
                // either icon has no bitmap.
                if (iconP == null)
                {
                    // No icon exists, just add it as-is.
                    AddUnpairedAction(actI);
                    continue;
                }

                // Get a collection of all remaining actions that match the icon of our pair.
                var matching = actions.Where(i => i.MenuInfo.Icon == iconP.Value);
                // If none, then just add our action as unpaired.
                if (!matching.Any())
                {
                    AddUnpairedAction(actI);
                    continue;
                }

                // Get the matching action, remove it from the remaining actions.
                T actP = matching.Single();
                actions.Remove(actP);

                // Now make a pair of the two actions, and add it to the stack panel.
                var icons = IconPairs();
                ActionButtonPair<T> pair;
                // The action whose icon sits in the key column goes in slot A, the left one.
                // Example: with ZoomOut listed before ZoomIn, actI is ZoomOut, which is not a key,
                // so the pair is built as (ZoomIn, ZoomOut).
                if (icons.KeysList().Contains(actI.MenuInfo.Icon))
                    pair = new ActionButtonPair<T>(actI, actP);
                else
                    pair = new ActionButtonPair<T>(actP, actI);
                // Clicks on either half of the pair are forwarded to this group's handler.
                pair.ActionClicked += (i) => ActionClicked(i);

                this._Buttons.Add(pair.A);
                this._Buttons.Add(pair.B);

                _MainPanel.AddToStack(pair);
            }

            // Init runs only after every button has been stacked, so the border wraps the finished
            // panel.
            this.Init(_MainPanel, ScreenBorder.DefaultDarkBorder());
        }
        /// <summary>
        /// Gives an action with no usable partner its own button, wired to the same click handler
        /// as the paired ones.
        /// </summary>
        void AddUnpairedAction(T action)
        {
            ActionIconButton<T> btn = new ActionIconButton<T>(action);
            _MainPanel.AddToStack(btn);
            btn.Click += (e) =>
            {
                ActionClicked(btn);
            };
            _Buttons.Add(btn);
        }

        /// <summary>
        /// Looks the icon up in both directions, key to value and value to key. Example:
        /// RotateRight is found as a value and yields RotateLeft. The result is null unless both
        /// icons also have a bitmap, so an imageless icon is never paired.
        /// </summary>
        public static MenuIcon? Partner(MenuIcon icon)
        {
            var dict = IconPairs();
            MenuIcon other;
            if (dict.ContainsKey(icon))
                other = dict.GetValueFromKey(icon);
            else if (dict.ContainsValue(icon))
                other = dict.GetKeyFromValue(icon);
            else
                return null;

            // check both exist
            Drawing.Bitmap bmpI = MenuItemInfo.GetIconImage(icon);
            Drawing.Bitmap bmpO = MenuItemInfo.GetIconImage(other);
            if (bmpI == null || bmpO == null)
                return null;

            return other;
        }
        /// <summary>
        /// A new table is built on each call. Left-hand icons are keys, and each pair's key icon
        /// goes to the left button.
        /// </summary>
        public static UniqueDictionary<MenuIcon, MenuIcon> IconPairs()
        {
            var dict = new UniqueDictionary<MenuIcon, MenuIcon>();
            dict.Add(MenuIcon.ResetView, MenuIcon.AxesEqual);
            dict.Add(MenuIcon.RotateLeft, MenuIcon.RotateRight);
            dict.Add(MenuIcon.ZoomIn, MenuIcon.ZoomOut);
            dict.Add(MenuIcon.Rotate, MenuIcon.RotateFine);
            dict.Add(MenuIcon.Perspective3d, MenuIcon.Ortho3d);
            dict.Add(MenuIcon.AxisAlign3d, MenuIcon.AxisAlignXY);
            dict.Add(MenuIcon.AxisAlignXZ, MenuIcon.AxisAlignYZ);
            dict.Add(MenuIcon.Pan, MenuIcon.PanFine);
            dict.Add(MenuIcon.RotateExplorer, MenuIcon.RotateExplorerFine);
            dict.Add(MenuIcon.PanDepth, MenuIcon.PanDepthFine);
            dict.Add(MenuIcon.FlipLeftRight, MenuIcon.FlipUpDown);
            dict.Add(MenuIcon.Selection, MenuIcon.Measurement);
            dict.Add(MenuIcon.ZoomBig, MenuIcon.ZoomFine);

            return dict;
        }
    }
    public class CommitActionButtonGroup : ActionButtonGroup<UserAction>
    {
        public CommitActionButtonGroup(List<UserAction> actions) : base(actions)
        {
        }

        protected override void ActionClicked(ActionIconButton<UserAction> button)
        {
            button.Action.Activate();
        }
    }

    public class MouseDragActionButtonGroup : ActionButtonGroup<UserActionBase>
    {
        private TargetStateSet<Drawing.Color> _OffColors = ScreenBorder.SelectableBorderWhite();
        private Drawing.Color _OnColor = Colors.Black;

        /// <summary>
        /// Any key press clears every toggled button, so a keyboard shortcut takes over from a
        /// button-selected drag mode.
        /// </summary>
        public MouseDragActionButtonGroup(List<UserActionBase> actions) : base(actions)
        {
            // Clear focus if a key is pressed
            Actions.KeyDownOccurred += (k) =>
            {
                ResetGroupFocus();
            };
        }

        public void ResetGroupFocus()
        {
            foreach (var i in _Buttons)
            {
                TurnItemOff(i);
            }
        }

        /// <summary>
        /// Forces the action's key guarantee to Yes and paints all three border states black,
        /// marking the button as on.
        /// </summary>
        private void TurnItemOn(ActionIconButton<UserActionBase> button)
        {
            button.Action.SetKeyGuarantee(KeyStateGuarantee.Yes);
            button.SetBorderColorSet(_OnColor, _OnColor, _OnColor);
        }
        /// <summary>
        /// Only a Yes guarantee is lowered to Neither; any other guarantee value on the action is
        /// left as it was. The border returns to the selectable white set.
        /// </summary>
        private void TurnItemOff(ActionIconButton<UserActionBase> button)
        {
            if (button.Action.Activation.KeyGuarantee == KeyStateGuarantee.Yes)
                button.Action.SetKeyGuarantee(KeyStateGuarantee.Neither);
            button.SetBorderColorSet(
                _OffColors.Idle,
                _OffColors.Direct,
                _OffColors.MouseDown);
        }

        /// <summary>
        /// Acts like a radio group that can be emptied: clicking the lit button switches it off,
        /// and clicking any other button lights it and darkens the rest. At most one button is lit
        /// after any click.
        /// </summary>
        protected override void ActionClicked(ActionIconButton<UserActionBase> button)
        {
            // if already on, clicking will turn it off
            // otherwise, turn it on
            if (button.Action.Activation.KeyGuarantee == KeyStateGuarantee.Yes)
            {
                TurnItemOff(button);
            }
            else
            {
                TurnItemOn(button);
                // turn off other buttons
                foreach (var i in _Buttons)
                {
                    if (i != button)
                        TurnItemOff(i);
                }
            }
        }
    }


    /// <summary>
    /// Lays out two action buttons side by side; on hover it adds the hovered button's description
    /// and shortcut labels to the right.
    /// </summary>
    public class ActionButtonPair<T> : ScreenStage where T : UserActionBase
    {
        public ActionIconButton<T> A;
        public ActionIconButton<T> B;

        private ScreenLabel _LabelA;
        private ScreenLabel _LabelB;
        private ScreenLabel _ShortCutA;
        private ScreenLabel _ShortCutB;
        /// <summary>
        /// Icon width plus 4 pixels; the same value serves as both width and height of each slot.
        /// </summary>
        private double _ItemSize;
        private double _Spacing;
        private ActionIconButton<T> _HoverAction;

        private Vector2d PlacementA { get => new Vector2d(0, 0); }
        private Vector2d PlacementB { get => new Vector2d(_Spacing + _ItemSize, 0); }
        /// <summary>
        /// Width is three gaps plus two slots, and height is one slot plus two gaps. Example: with
        /// IconSize.X = 32, the slot is 36, so the size is 84 by 44, and B starts at x = 40.
        /// </summary>
        private Vector2d TotalSize {
            get => new Vector2d(_Spacing * 3 + _ItemSize * 2,
                _ItemSize + _Spacing * 2);
        }

        public ActionButtonPair(T actionA, T actionB) :
            this(new ActionIconButton<T>(actionA), new ActionIconButton<T>(actionB), InteractionMenu.IconSize.X)
        {
        }

        /// <summary>
        /// Either button may be null, in which case its labels, handlers and placement are skipped.
        /// </summary>
        public ActionButtonPair(ActionIconButton<T> actionA, 
            ActionIconButton<T> actionB,
            double itemSize) : base(null)
        {
            // Sizing
            A = actionA;
            B = actionB;
            // Only the X component of the icon size is used, so each slot is square.
            _ItemSize = itemSize + 4;
            _Spacing = 4;

            SetMinSize(TotalSize);

            if (A != null)
            {
                _LabelA = new ScreenLabel(A.InfoString, 16);
                _ShortCutA = new ScreenLabel(A.ShortCut, 16);
                A.Actions.MouseEnterAny += (_) => MouseEnterA();
                A.Actions.MouseLeaveAny += (_) => MouseLeave(true);
                A.Click += (m) => OnActionClicked(A);
                PlaceChildLiteral(A, PlacementA, AlignmentType.Low, AlignmentType.Low);
            }
            if (B != null)
            {
                _LabelB = new ScreenLabel(B.InfoString, 16);
                _ShortCutB = new ScreenLabel(B.ShortCut, 16);
                B.Actions.MouseEnterAny += (_) => MouseEnterB();
                B.Actions.MouseLeaveAny += (_) => MouseLeave(false);
                B.Click += (m) => OnActionClicked(B);
                PlaceChildLiteral(B, PlacementB, AlignmentType.Low, AlignmentType.Low);
            }
        }

        public event Action<ActionIconButton<T>> ActionClicked;
        private void OnActionClicked(ActionIconButton<T> button)
        {
            if (this.ActionClicked != null)
                ActionClicked(button);
        }

        /// <summary>
        /// Each label pair is placed as a child on its first hover only; later hovers just make it
        /// visible again.
        /// </summary>
        private bool _AddedA;
        private bool _AddedB;
        /// <summary>
        /// The work is queued through DoAtSync, like every other change to this stage's children
        /// here.
        /// </summary>
        private void MouseEnterA()
        {
            this.DoAtSync(() => {
                if (!_AddedA)
                {
                    AddHoverLabels(_LabelA, _ShortCutA);
                    _AddedA = true;
                }
                else
                {
                    _LabelA.IsVisible = true;
                    _ShortCutA.IsVisible = true;
                }
            });
        }
        private void MouseEnterB()
        {
            this.DoAtSync(() => {
                if (!_AddedB)
                {
                    AddHoverLabels(_LabelB, _ShortCutB);
                    _AddedB = true;
                }
                else
                {
                    _LabelB.IsVisible = true;
                    _ShortCutB.IsVisible = true;
                }
            });
        }
        /// <summary>
        /// Hides the labels of the half being left; the labels stay attached so the next hover can
        /// show them again.
        /// </summary>
        private void MouseLeave(bool isA)
        {
            this.DoAtSync(() => {
                if (isA)
                {
                    _LabelA.IsVisible = false;
                    _ShortCutA.IsVisible = false;
                }
                else
                {
                    _LabelB.IsVisible = false;
                    _ShortCutB.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// Both halves use the same spot at x = 3 × _ItemSize, beyond B's right edge at _Spacing +
        /// 2 × _ItemSize (108 against 76 for a 36 slot). The shortcut sits 16 pixels lower to match
        /// the 16-size label text. Only one set is visible at a time because leaving a button hides
        /// its labels.
        /// </summary>
        private void AddHoverLabels(ScreenLabel label, ScreenLabel shortCut)
        {
            label.SetMargin(0);
            label.SetPadding(0);
            shortCut.SetMargin(0);
            shortCut.SetPadding(0);
            Vector2d loc = new Vector2d(_ItemSize * 3, 0);
            PlaceChildLiteral(label, loc, AlignmentType.Low, AlignmentType.Low);
            PlaceChildLiteral(shortCut, loc + new Vector2d(0, 16), AlignmentType.Low, AlignmentType.Low);
        }
    }

    public class ActionIconButton<T> : ScreenButton where T : UserActionBase
    {
        public T Action;

        public string InfoString => Action.ActionDoes;
        /// <summary>
        /// Wraps the action's activation text, for example "Shortcut: (" + text + ")".
        /// </summary>
        public string ShortCut => "Shortcut: (" + Action.ActivationString() + ")";

        /// <summary>
        /// Returns a text button showing the icon's name when no bitmap exists; otherwise returns
        /// an image button of IconSize.
        /// </summary>
        protected static ScreenButton GetButton(T action)
        {
            var img = MenuItemInfo.GetIconImage(action.MenuInfo.Icon);
            if (img == null)
                return new ScreenButton(action.MenuInfo.Icon.ToString(), 16);

            return new ScreenButton(
                new BitmapImage(img),
                InteractionMenu.IconSize);
        }

        public ActionIconButton(T action) : base(new BitmapImage(
            MenuItemInfo.GetIconImage(action.MenuInfo.Icon)),
            InteractionMenu.IconSize)
        {
            this.Action = action;
        }
    }

    public class MouseDragActionIconButton : ActionIconButton<UserActionMouseDrag>
    {
        public MouseDragActionIconButton(UserActionMouseDrag action) : base(action)
        {
        }
    }
}
