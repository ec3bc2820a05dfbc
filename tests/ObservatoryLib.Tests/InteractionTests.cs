/*
 * Drives a fake window through SyncableInputIdentifier to check drag, key-shortcut and click
 * routing. The fake window maps each 100-pixel column of x to one item's pick name. Every raised
 * event is synchronized at once, so each assert sees the result of the calls before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib;
using ObservatoryLib.Forms;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Mouse and keys from a window's control, through SyncableInputIdentifier, to the
    /// syncables under the pointer and their user actions.
    /// </summary>
    public class InteractionTests
    {
        [Fact]
        public void DragStartsWithAResettingEventThenFollowsThePointerOutsideTheItem()
        {
            var item = new SyncableTreeBase<ISyncableChild>();
            var drags = new List<MouseDragEventArgs>();
            item.Actions.Drag += drags.Add;
            var window = new Window(item);

            // Down at x 10 hits the only item. Deltas are measured from the down point: the move
            // to (150, 40) gives (140, 20) and the up at 160 gives 150. The move after the up adds
            // no drag, so there are three.
            window.Down(10, 20);
            // x 150 falls in the second column, where no item exists, yet the drag still follows
            // the pointer.
            window.Move(150, 40);
            window.Up(160, 50);
            window.Move(170, 60);

            Assert.Equal(3, drags.Count);
            Assert.True(drags[0].IsResetting);
            Assert.Equal(0, drags[0].DragDelta.X);
            Assert.False(drags[1].IsResetting);
            Assert.Equal(140, drags[1].DragDelta.X);
            Assert.Equal(20, drags[1].DragDelta.Y);
            Assert.Equal(150, drags[2].DragDelta.X);
            Assert.False(item.Actions.HasMouseCapture);
        }

        [Fact]
        public void CtrlFFlipsOnlyWhileCtrlIsHeldAndReadsAsTheMenuShowsIt()
        {
            // The background actions of a 2D view give the menu entries whose activation strings
            // are checked below.
            var view = new ViewingManager2d(new NamedLock(), RectangularArea.UnitSquare(), SignedAxisBasis.XpYp(), 400, 300);
            var actions = view.BackgroundInteractions();
            var flip = actions.Single(a => a.MenuInfo.Icon == MenuIcon.FlipUpDown);
            Assert.Equal("Ctrl+F", flip.ActivationString());
            Assert.Equal("Ctrl+Drag", actions.Single(a => a.MenuInfo.Icon == MenuIcon.PanFine).ActivationString());

            var background = new SyncableTreeBase<ISyncableChild>();
            background.Actions.Register(flip);
            int flips = 0;
            flip.WasActivated += _ => flips++;
            var window = new Window(background);
            Inputs.RegisterForm(window);
            // Starts with no key recorded as held, so Ctrl counts only once Press adds it.
            Inputs.ClearKeysDown();

            // F alone does not flip. With Ctrl held it flips once.
            window.Tap(Keys.F, 'f');
            Assert.Equal(0, flips);

            window.Press(Keys.ControlKey);
            window.Tap(Keys.F, '\x06');
            Assert.Equal(1, flips);

            // With Shift held as well, the same tap does not flip, so the shortcut needs Ctrl
            // alone.
            window.Press(Keys.ShiftKey);
            window.Tap(Keys.F, '\x06');
            window.Release(Keys.ShiftKey);
            window.Release(Keys.ControlKey);
            Assert.Equal(1, flips);
        }

        [Fact]
        public void AClickReachesOnlyTheItemUnderThePointerAndItsParent()
        {
            var parent = new SyncableTreeBase<ISyncableChild>();
            var a = new SyncableTreeBase<ISyncableChild>() { Parent = parent };
            var b = new SyncableTreeBase<ISyncableChild>();
            var clicked = new List<string>();
            a.Actions.Click += _ => clicked.Add("a");
            b.Actions.Click += _ => clicked.Add("b");
            parent.Actions.Click += _ => clicked.Add("parent");
            bool bSawDownElsewhere = false;
            b.Actions.MouseDownOccurred += _ => bSawDownElsewhere = true;
            // a covers x 0 to 99, b covers 100 to 199 and parent covers 200 to 299. A click at x
            // 50 reaches a and, as a's parent, parent. b is not clicked but still sees the mouse
            // down, and focus goes to a.
            var window = new Window(a, b, parent);

            window.Down(50, 10);
            window.Up(50, 10);

            Assert.Equal(new[] { "a", "parent" }, clicked.OrderBy(s => s).ToArray());
            Assert.True(bSawDownElsewhere);
            Assert.True(a.Actions.HasFocus);
            Assert.False(b.Actions.HasFocus);
        }

        /// <summary>
        /// A window's control whose click-pick finds the i-th item at x in [100 i, 100 i + 100)
        /// and nothing beyond. Each event is handled at once, as at the next sync.
        /// </summary>
        private class Window : IObsControl
        {
            private readonly SyncableInputIdentifier _Input;

            /// <summary>
            /// Item i's first automatic pick name sits at index i of names, so the click-pick
            /// lambda can turn a column number into a name.
            /// </summary>
            public Window(params SyncableBase[] items)
            {
                var map = new PickIdTreeMapping<ISyncable>();
                var names = items.Select(i => i.Actions.PickNames.Auto(0).Name).ToArray();
                foreach (var i in items) map.RegisterSequenceToItem(i, i.Actions.PickNames);
                _Input = new SyncableInputIdentifier(new NamedLock(), this, () => items,
                    name => map.ActivatedItem(name)?.ParentQueue(),
                    request => request.DoCallBack(request.Mouse.X / 100 < names.Length ? names[request.Mouse.X / 100] : PickId.MissName));
            }

            public void Down(int x, int y) => Handle(() => MouseDown(Left(x, y)));
            public void Move(int x, int y) => Handle(() => MouseMove(Left(x, y)));
            public void Up(int x, int y) => Handle(() => MouseUp(Left(x, y)));
            public void Press(Keys key) => Handle(() => KeyDown(new KeyEventArgs(key)));
            public void Release(Keys key) => Handle(() => KeyUp(new KeyEventArgs(key)));

            /// <summary>
            /// Down, press and up of one key, handled together as a quick tap is.
            /// </summary>
            public void Tap(Keys key, char c) => Handle(() =>
            {
                KeyDown(new KeyEventArgs(key));
                KeyPress(new KeyPressEventArgs(c));
                KeyUp(new KeyEventArgs(key));
            });

            private static MouseEventArgs Left(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

            /// <summary>
            /// Synchronizing straight after raising finishes each event before the next one starts.
            /// </summary>
            private void Handle(Action raise)
            {
                raise();
                _Input.Synchronize();
            }

            public event Action<MouseEventArgs> MouseDown, MouseMove, MouseWheel, MouseUp, MouseDoubleClick;
            public event Action<KeyEventArgs> KeyDown, KeyUp;
            public event Action<KeyPressEventArgs> KeyPress;
            public event Action MouseLeave, Paint, Resize;
            public ObservatoryLib.Drawing.Size ClientSize => new ObservatoryLib.Drawing.Size(400, 300);
            public void Invalidate() { }
            public void Dispose() { }
            /// <summary>
            /// Runs the action at once on the calling thread.
            /// </summary>
            public void BeginInvoke(Action action) => action();
            public void SetLocationAndSize(ObservatoryLib.Drawing.Point point, ObservatoryLib.Drawing.Size size) { }
        }
    }
}
