/*
 * Provides a single-line editable text field. A ScreenString and a ScreenCursor sit on a
 * ScreenStage inside a border, and two indexes drive every edit: the caret and the other end of
 * the selection. Key and mouse events either move those indexes through AdvanceCursor or edit the
 * string, after which OnTextChanged records the text in the undo history and raises TextChanged;
 * Enter raises TextCommitted. When the caret leaves the visible width, a chaser slides the string
 * sideways, and a stencil set during layout clips it to the inner area.
 */
using System;
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;
namespace ObservatoryLib
{
    public class ScreenTextBox : ScreenCanvas
    {
        public string Text { get { return String.Text; } }

        protected ScreenString String;
        protected ScreenCursor Cursor;
        protected ScreenStage _Stage;

        // Text caret/cursor is at indices [0..n] where n = text length, and 0 is before position 0.
        private int CursorIndex = 0;
        /// <summary>
        /// The other end of the selection; when it equals CursorIndex nothing is selected. The
        /// selection runs from the smaller index to the larger, with the larger end exclusive.
        /// </summary>
        private int HighlightIndex = 0;

        // This mainly is to allow the user to make radical modifications to the text.
        private PastFutureQueue<string> _PastFuture;

        public bool BorderStyleIsTransparent = false;

        public const int DefaultMinWidth = 20;

        public ScreenTextBox(string text, double fontSize = 16, bool isTransparent = false) : base(null, null, "textbox: " + text)
        {
            // Scrolling toward a new view start is animated over 0.2 seconds.
            _ViewStartChaser = new TargetChaser(_ViewStart) { Duration = TimeSpan.FromSeconds(.2) };

            String = new ScreenString(text, fontSize);
            Cursor = new ScreenCursor(fontSize, "cursor");
            BorderStyleIsTransparent = isTransparent;
            _Stage = new ScreenStage("textBoxContainer");
            _Margin = new LeftTopRightBottom<double>(2, 1, 2, 1);
            _Padding = new LeftTopRightBottom<double>(2);
            // Margin (2,1,2,1) plus padding 2 on each side puts the string's top-left at (4, 3).
            Vector2d off = _Margin.Add(_Padding).TopLeft();

            _Stage.PlaceChildLiteral(String, off, AlignmentType.Low, AlignmentType.Low);
            _Stage.PlaceChildLiteral(Cursor, off, AlignmentType.Low, AlignmentType.Low, String.ContentLayers);
            _Stage.SetMinWidth(DefaultMinWidth);
            // The minimum height is the font size plus the vertical margin and padding: 16 + 2 + 4
            // = 22.
            _Stage.SetMinHeight(fontSize + (_Margin.Size().Y) + (_Padding.Size().Y));

            TargetStateSet<Color> border = GetBorderColors();
            TargetStateSet<Color> background = isTransparent ? new TargetStateSet<Color>(Colors.Transparent) : new TargetStateSet<Color>(Colors.White);
            Init(_Stage, new ScreenBorder("text background", background, border, 2));


            // The history is seeded with the starting text, so undo can return to it.
            _PastFuture = new PastFutureQueue<string>(text);

            InitEvents();
        }

        private void InitEvents()
        {
            // Deletions and Enter act on key down, caret moves act on key up, and printable
            // characters arrive through KeyPress.
            Actions.KeyDownReceived += OnKeyDownReceived;
            Actions.KeyUpReceived += OnKeyUpReceived;
            Actions.KeyPressReceived += (KeyPressEventArgs k) => OnKeyPressed(k.KeyChar);

            // init mouse events.
            Actions.MouseDoubleClickReceived += (MouseEventActivatedArgs m) => OnMouseDoubleClick();
            Actions.MouseDownReceived += OnMouseCaptured;
            Actions.MouseDownOccurred += OnMouseCaptureSuperseded;
            Actions.Drag += Actions_Drag;
        }

        /// <summary>
        /// Whether Shift was held when the last key went down: a caret key acts on its release,
        /// and a quick Shift+End may let go of Shift first.
        /// </summary>
        private bool _ShiftAtKeyDown;

        private void OnKeyDownReceived(KeyEventArgs obj)
        {
            if (!Actions.HasFocus) { return; }
            _ShiftAtKeyDown = Inputs.IsKeyDown(Keys.ShiftKey);
            if (obj.KeyCode == Keys.Back)
            {
                OnBackSpaceKeyPressed();
            }
            else if (obj.KeyCode == Keys.Delete)
            {
                OnDeleteKeyPressed();
            }
            else if (obj.KeyCode == Keys.Enter || obj.KeyCode == Keys.Return)
            {
                OnReturnPressed();
            }
        }

        private void OnKeyUpReceived(KeyEventArgs obj)
        {
            if (!Actions.HasFocus) { return; }

            var shiftHeld = _ShiftAtKeyDown;

            if (obj.KeyCode == Keys.Left)
            {
                AdvanceCursor(false, shiftHeld);
            }
            else if (obj.KeyCode == Keys.Right)
            {
                AdvanceCursor(true, shiftHeld);
            }
            else if (obj.KeyCode == Keys.End)
            {
                // Home and End jump the caret to either end; when Shift was down, the selection
                // anchor stays where it was.
                AdvanceCursor(String.Text.Length, shiftHeld);
            }
            else if (obj.KeyCode == Keys.Home)
            {
                AdvanceCursor(0, shiftHeld);
            }
        }

        private void OnMouseCaptured(MouseEventActivatedArgs m)
        {
            m.HandledBy.Add(Actions);
            Cursor.SetActive(true);

            // Mouse X becomes a string-local offset by subtracting the viewport left and the
            // string's laid-out left, which already includes the scroll shift from
            // UpdateViewStart. A click then collapses the selection at the nearest index.
            int index = String.NearestIndex(m.X - _Sync.View.Camera.ViewPortLeft - String.Location.X);
            AdvanceCursor(index, false);
            OnSourceUpdatedInternally();
        }
        private void OnMouseCaptureSuperseded(MouseEventArgs m)
        {
            // Losing mouse capture hides the caret and collapses the selection onto it.
            Cursor.SetActive(false);
            AdvanceCursor(CursorIndex, false);
        }

        private void OnMouseDoubleClick()
        {
            // Double click selects everything: anchor at 0, caret at the end.
            HighlightIndex = 0;
            AdvanceCursor(String.Text.Length, true);
        }

        private void Actions_Drag(MouseDragEventArgs m)
        {
            int index = String.NearestIndex(m.X - _Sync.View.Camera.ViewPortLeft - String.Location.X);
            int drag = String.NearestIndex(m.DragStart.X - _Sync.View.Camera.ViewPortLeft - String.Location.X);
            // The drag start anchors the selection and the current point is the caret, so dragging
            // left selects backward.
            HighlightIndex = drag;
            AdvanceCursor(index, true);
        }

        private void OnKeyPressed(char c)
        {
            // key press event
            if (!Actions.HasFocus) { return; }

            // These three character values are dropped before any other handling.
            if (c == 6 || c == ')' || c == 163)
            {
                return;
            }

            // Control characters go to the shortcut handler. Any other character first replaces
            // the selection and is then typed.
            if (Char.IsControl(c))
            {
                OnSpecialKeyPressed(c);
                return;
            }
            if (HighlightIndex != CursorIndex)
            {
                DeleteSelection();
            }

            TypeSingleCharacter(c);
        }

        private void OnDeleteKeyPressed()
        {
            if (HighlightIndex != CursorIndex)
            {
                DeleteSelection();
                return;
            }
            DeleteNextCharacter();
        }

        private void OnBackSpaceKeyPressed()
        {
            if (HighlightIndex != CursorIndex)
            {
                DeleteSelection();
                return;
            }
            DeletePreviousCharacter();
        }

        /// <summary>
        /// The caret is hidden and the selection collapsed before TextCommitted reports the final
        /// text.
        /// </summary>
        private void OnReturnPressed()
        {
            Cursor.SetActive(false);
            AdvanceCursor(CursorIndex, false);
            OnSourceUpdatedInternally();
            Actions.OnMouseDownOccurred(null);
            OnTextCommitted();
        }

        private void OnSpecialKeyPressed(char c)
        {
            // The action depends on which letter key is down, and fires only when exactly one of
            // A, C, X, V, Y, Z is down. C copies, X cuts, V pastes, Y redoes, Z undoes and A
            // selects all; any other combination does nothing.
            bool shiftHeld = Inputs.IsKeyDown(Keys.A);
            bool ctrlHeld = Inputs.IsKeyDown(Keys.C);
            bool xHeld = Inputs.IsKeyDown(Keys.X);
            bool pHeld = Inputs.IsKeyDown(Keys.V);
            bool yHeld = Inputs.IsKeyDown(Keys.Y);
            bool zHeld = Inputs.IsKeyDown(Keys.Z);
            if (ctrlHeld && (!xHeld && !pHeld && !yHeld && !zHeld && !shiftHeld))
            {
                CopySelectionToClipboard();
            }
            else if (xHeld && (!ctrlHeld && !pHeld && !yHeld && !zHeld && !shiftHeld))
            {
                CopySelectionToClipboard();
                DeleteSelection();
            }
            else if (pHeld && (!xHeld && !ctrlHeld && !yHeld && !zHeld && !shiftHeld))
            {
                PasteFromClipboard();
            }
            else if (yHeld && (!xHeld && !ctrlHeld && !pHeld && !zHeld && !shiftHeld))
            {
                RedoTextEdit();
            }
            else if (zHeld && (!xHeld && !ctrlHeld && !yHeld && !pHeld && !shiftHeld))
            {
                UndoTextEdit();
            }
            else if (shiftHeld && (!xHeld && !ctrlHeld && !yHeld && !zHeld && !pHeld))
            {
                HighlightIndex = 0;
                AdvanceCursor(String.Text.Length, true);
            }
        }

        private void UndoTextEdit()
        {
            ShowFromHistory(_PastFuture.MoveBack());
        }
        private void RedoTextEdit()
        {
            ShowFromHistory(_PastFuture.MoveForward());
        }

        /// <summary>
        /// Undo and redo show a text from the history and tell listeners, without adding to the
        /// history; when the history gives the text already shown (nothing to undo or redo),
        /// nothing is told.
        /// </summary>
        private void ShowFromHistory(string text)
        {
            if (text == String.Text) { return; }
            ReplaceText(text);
            OnTextChanged(false);
        }

        /// <summary>
        /// A shorter text brings the caret and the selection's other end back inside it.
        /// </summary>
        public void ReplaceText(string value)
        {
            // ReplaceText does not call OnTextChanged, so a replacement from outside neither
            // enters the history nor raises TextChanged. Clamping keeps the selection, because the
            // anchor is clamped separately first.
            String.ReplaceText(value);
            if (CursorIndex > value.Length || HighlightIndex > value.Length)
            {
                HighlightIndex = Math.Min(HighlightIndex, value.Length);
                AdvanceCursor(Math.Min(CursorIndex, value.Length), true);
            }
        }

        private void TypeSingleCharacter(char c)
        {
            // Inserts at the caret, then steps right with the selection collapsed. "ab" with the
            // caret at 1 and x typed becomes "axb" with the caret at 2.
            String.InsertChar(c, CursorIndex);
            AdvanceCursor(true, false);
            OnTextChanged();
        }

        private void TypeString(string s)
        {
            String.InsertString(s, CursorIndex);
            AdvanceCursor(CursorIndex + s.Length, false);
            OnTextChanged();
        }



        private void DeleteNextCharacter()
        {
            // At the end of the text nothing happens. Otherwise the caret index stays put, while
            // AdvanceCursor collapses the selection and repositions the caret.
            if (CursorIndex == String.Text.Length) { return; }

            String.RemoveChar(CursorIndex);
            AdvanceCursor(CursorIndex, false);
            OnTextChanged();
        }

        private void DeletePreviousCharacter()
        {
            if (CursorIndex == 0) { return; }

            // Removes the character left of the caret, then moves the caret one step left.
            String.RemoveChar(CursorIndex - 1);
            AdvanceCursor(false, false);
            OnTextChanged();
        }


        private void DeleteSelection()
        {
            int start = Math.Min(HighlightIndex, CursorIndex);
            int end = Math.Max(HighlightIndex, CursorIndex);

            // RemoveCharRange is inclusive, so end - 1 removes exactly the selection: indexes 1
            // and 3 on "hello" remove "el". The caret then lands on start.
            String.RemoveCharRange(start, end - 1);
            AdvanceCursor(start, false);
            OnTextChanged();
        }

        private void CopySelectionToClipboard()
        {
            if (HighlightIndex == CursorIndex) { return; }

            int start = Math.Min(HighlightIndex, CursorIndex);
            int end = Math.Max(HighlightIndex, CursorIndex);

            var p = PlatformInjectionFactory.GetClipboard();

            // Copies the same span that DeleteSelection removes.
            p.SetText(String.Text.Substring(start, end - start));
        }

        private void PasteFromClipboard()
        {
            var p = PlatformInjectionFactory.GetClipboard();

            // Nothing happens without clipboard text. Otherwise the selection is replaced and the
            // caret ends after the pasted text.
            if (p.ContainsText())
            {
                if (HighlightIndex != CursorIndex) { DeleteSelection(); }
                string s = p.GetText();
                TypeString(s);
            }
        }


        private void AdvanceCursor(bool forward, bool preserveHighlight)
        {
            int idx = CursorIndex;
            if (forward)
            {
                idx++;
                // Steps are clamped to 0..length, so moving right from the end of a 5-character
                // text stays at 5.
                idx = Math.Min(idx, String.Text.Length);
            }
            else
            {
                idx--;
                idx = Math.Max(idx, 0);
            }
            AdvanceCursor(idx, preserveHighlight);
        }


        private double _ViewStart;
        private TargetChaser _ViewStartChaser;

        private void AdvanceCursor(int index, bool preserveHighlight)
        {
            CursorIndex = index;
            if (!preserveHighlight) { HighlightIndex = CursorIndex; }

            double preferred = String.PositionAtIndex(CursorIndex);
            double highlightPos = String.PositionAtIndex(HighlightIndex);


            // The chaser's target is used rather than _ViewStart, so moves made during an
            // animation build on the pending scroll.
            double currViewStart = _ViewStartChaser.Target;

            double pos = preferred - currViewStart;
            double highpos = highlightPos - currViewStart;
            double newViewStart = currViewStart;
            // The usable width is the allocated width minus the margin and padding on both sides
            // (8), minus 2 more.
            double width = _LastAllocatedSize.X - _Margin.Add(_Padding).LeftRight() - 2;
            if (pos < 0)
            {
                newViewStart += pos;
            }
            if (pos > width)
            {
                // Past the right edge, the view moves so the caret lands 40 inside it. With width
                // 100, view 0 and caret at 130, the new view start is 70 and the caret sits at 60.
                newViewStart += (pos - width + 40);
            }
            if (newViewStart != currViewStart)
            {
                _ViewStartChaser.SetTarget(newViewStart, UpdateViewStart, () =>
                {

                });
            }

            // The caret is placed against the current _ViewStart first; UpdateViewStart moves it
            // again on each chaser step.
            pos = preferred - _ViewStart;
            highpos = highlightPos - _ViewStart;
            Cursor.SetHorizontalPosition(
                pos,
                highpos);
        }

        private void UpdateViewStart(double vs)
        {
            _ViewStart = vs;
            // Shifts the string left by _ViewStart within its padded offset, then recomputes the
            // caret and selection against the new scroll.
            _Stage.UpdatePlacement(String, Placement.Literal(_Margin.Add(_Padding).TopLeft() + new Vector2d(-_ViewStart, 0), AlignmentType.Low, AlignmentType.Low));


            double preferred = String.PositionAtIndex(CursorIndex);
            double highlightPos = String.PositionAtIndex(HighlightIndex);

            double pos = preferred - _ViewStart;
            double highpos = highlightPos - _ViewStart;
            Cursor.SetHorizontalPosition(pos, highpos);
        }

        public override void Synchronize()
        {
            base.Synchronize();
            // The chaser advances once per Synchronize call until it completes.
            if (!_ViewStartChaser.IsComplete())
            {
                _ViewStartChaser.TryAdvanceTowardTarget();
            }
        }

        public event Action<string> TextChanged;
        protected virtual void OnTextChanged(bool isNewPresent = true)
        {
            // Undo and redo pass false, so the history keeps its place instead of gaining a new
            // entry.
            if (isNewPresent)
            {
                _PastFuture.PresentIs(String.Text);
            }
            if (TextChanged != null)
            {
                TextChanged(String.Text);
            }
        }

        public event Action<string> TextCommitted;
        protected virtual void OnTextCommitted()
        {
            if (TextCommitted != null)
            {
                TextCommitted(String.Text);
            }
        }

        protected virtual TargetStateSet<Color> GetBorderColors()
        {
            return GetBorderColors(Colors.Blue);
        }
        protected TargetStateSet<Color> GetBorderColors(Color baseColor)
        {
            Color dull = baseColor.ModulateBrightness(0.5);
            // The state set holds four colors: light gray (or transparent for the transparent
            // style), the base color at half brightness twice, then the full base color.
            return new TargetStateSet<Color>((BorderStyleIsTransparent ? Colors.Transparent : Colors.LightGray), dull, dull, baseColor);
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            // Without a sync view, only DoneSerializing runs.
            if(ShortCircuit(baseLayer, location, size) || _Sync == null) { DoneSerializing(baseLayer, location, size);return; }
            if (_Stage._ContentSize.HasValue)
            {
                // If text is too long to display, then we can make use of the stencil
                // functionality.
                double sides = _Margin.Add(_Padding).LeftRight();
                // The stencil spans the area inside the margin and padding horizontally and the
                // full height vertically, offset by the viewport, so long text scrolled past the
                // inner area is clipped.
                double start = location.X + sides + _Sync.View.Camera.ViewPortLeft;
                double end = location.X + size.X - sides + _Sync.View.Camera.ViewPortLeft;
                double top = location.Y - _Sync.View.Camera.ViewPortTop;
                double bottom = top + size.Y;
                _Stage.SetStencil(new Stencil(start, end, top, bottom));
            }
            LayoutAndSerializeDontCallDone(baseLayer, location, size);
            DoneSerializing(baseLayer, location, size);
        }

    }

}
