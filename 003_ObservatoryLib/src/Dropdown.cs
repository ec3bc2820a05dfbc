/*
 * Shows a one-line header button with the chosen item's text and a down arrow, and on click places
 * a scrollable list of item labels just below it. The constructor sizes everything from the widest
 * item label. It then builds the labels, the header and the menu window, and in AlwaysShowing mode
 * places the menu at once. Clicking a label stores its index, rewrites the header text, closes the
 * menu and raises ItemSelected on a separate task. ClearMenu and ReplaceMenu rebuild the labels,
 * the menu and the header inside DoAtSync, and any mouse-down routed here closes the menu except
 * in AlwaysShowing mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class Dropdown : ScreenStage
    {
        /// <summary>
        /// Labels in the same order as the strings given; _SelectedIndex indexes this list, and -1
        /// means nothing is selected.
        /// </summary>
        List<ScreenLabel> _Items;
        private int _SelectedIndex = -1;

        public DropdownMode Mode { get; private set; }

        public double FontSize { get; private set; }
        double _Width;
        double _HeaderHeight;
        double _DropdownHeight;

        ScreenButton _HeaderButton;
        ScreenString _HeaderString;
        ScreenScrollWindow1d _Menu;

        /// <summary>
        /// True while the menu window is placed as a child; MakeMenu reads it to decide whether a
        /// rebuilt menu is placed again.
        /// </summary>
        bool _DropdownShowing;

        Vector2d HeaderSize { get { return new Vector2d(_Width, _HeaderHeight); } }

        public Dropdown(string[] items, double dropdownHeight, int selectedIndex = -1, DropdownMode mode = DropdownMode.Auto, double fontSize = ScreenString.DefaultFontSize)
            :base(null)
        {
            // Width is the widest item label at this font size, e.g. labels 40 and 65 wide give
            // 65; with no items it is 0.
            _Width = items.Any() ? items.Max(i => ScreenLabel.SizeOfLabel(i, fontSize).X) : 0;
            // Header height is the height of an empty label, so it depends on the font size only.
            _HeaderHeight = ScreenLabel.SizeOfLabel("", fontSize).Y;
            _DropdownHeight = dropdownHeight;
            _SelectedIndex = selectedIndex;
            Mode = mode;
            FontSize = fontSize;

            _Items = MakeItems(items);
            
            SetMinSize(HeaderSize);

            MakeHeaderButton();
            MakeMenu(_Items);

            Actions.MouseDownOccurred += new Action<MouseEventActivatedArgs>(Actions_MouseDownAnywhere);
            Actions.MouseWheelReceived += new Action<MouseEventActivatedArgs>(Actions_MouseWheelReceived);

            if (Mode == DropdownMode.AlwaysShowing)
            {
                ShowDropdownMenu();
            }
        }

        void MakeHeaderButton()
        {
            // With any items, a -1 selection falls back to item 0, so the header shows the first
            // item instead of nothing.
            if (_Items.Any() && _SelectedIndex == -1) _SelectedIndex = 0;
            // Each call builds a new header, so the old button is removed first to keep only one.
            if (_HeaderButton != null) RemoveScreenChild(_HeaderButton);

            string selected = _SelectedIndex > -1 ? _Items[_SelectedIndex].Text : "";
            _HeaderString = new ScreenString(selected, FontSize);
            ScreenStackPanel stack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
            stack.IsHorizontal = true;
            stack.AddToStack(_HeaderString, ScreenButton.ArrowButtonStage(FontSize, ArrowDirection.Down));
            _HeaderButton = new ScreenButton(stack);
            PlaceChildLiteral(_HeaderButton, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            _HeaderButton.SetMinSize(HeaderSize);
            _HeaderButton.Click += new Action<ScreenClickEventArgs>(_HeaderButton_Click);
        }

        List<ScreenLabel> MakeItems(string[] items)
        {
            return items.Select(i=>
                {
                    var label = new ScreenLabel(i, FontSize, true);
                    label.SetPadding(0);
                    label.Click += new Action<ScreenClickEventArgs>(ItemClicked);
                    // Labels are as wide as the header minus the scroll bar thickness, so they
                    // fill the row beside the bar.
                    label.SetMinWidth(HeaderSize.X - ScrollBar.Thickness);
                    return label;
                }).ToList();
        }

        public void ClearMenu()
        {
            DoAtSync(() =>
                {
                    _Items.Clear();
                    MakeMenu(new ScreenLabel[0]);
                    // The index is cleared after the menu is emptied; MakeHeaderButton then finds
                    // no items and shows an empty header.
                    _SelectedIndex = -1;
                    MakeHeaderButton();
                });
        }

        public void ReplaceMenu(string[] words)
        {
            DoAtSync(() =>
            {
                _Items = MakeItems(words);
                // An index past the new list is dropped, and MakeHeaderButton then resets it to 0
                // if the new list has items; an index still in range is kept even if it now names
                // a different word.
                if (_SelectedIndex >= _Items.Count) _SelectedIndex = -1;
                MakeMenu(_Items);
                MakeHeaderButton();
            });
        }

        private void MakeMenu(IEnumerable<ScreenLabel> labels)
        {
            // The old window is removed before a new one is built; the new window is not placed
            // here, only by ShowDropdownMenu.
            if(_Menu != null)
            {
                RemoveScreenChild(_Menu);
                _Menu = null;
            }

            _Menu = new ScreenScrollWindow1d(_DropdownHeight, false, Mode == DropdownMode.Auto, "scroller");
            _Menu.AddItems(labels.Select(i => (ScreenBase)i).ToList());
            _Menu.SetMinSize(HeaderSize);

            // Only in AlwaysShowing mode is a rebuilt menu placed again at once; in other modes it
            // appears on the next header click.
            if (Mode == DropdownMode.AlwaysShowing && _DropdownShowing)
            {
                ShowDropdownMenu();
            }
        }

        private void Actions_MouseWheelReceived(MouseEventActivatedArgs obj)
        {
            // The wheel only scrolls the menu window, passing whether the delta is positive.
            _Menu.Scroll(obj.Delta > 0);
        }

        private void Actions_MouseDownAnywhere(MouseEventIdArgs obj)
        {
            CancelSelection();
        }

        public string SelectedItem()
        {
            // Copies the list and index under _Baton, so the index is checked against the same
            // list it indexes; returns null when nothing is selected or the index is out of range.
            lock(_Baton)
            {
                var items = _Items.ToArray();
                int selectedIndex = _SelectedIndex;

                if (selectedIndex >= 0 && selectedIndex < items.Length)
                {
                    return items[selectedIndex].Text;
                }

                return null;
            }
        }

        private void ItemClicked(ScreenClickEventArgs args)
        {
            DoAtSync(()=>
            {
                var source = args.Source as ScreenLabel;
                string text = source.Text;
                // IndexOf finds the clicked label by reference in the current list.
                _SelectedIndex = _Items.IndexOf(source);
                // Text is replaced in the existing header string instead of rebuilding the header
                // button.
                _HeaderString.ReplaceText(text);
                CancelSelection();

                OnItemSelected(text);
            });
        }

        public event Action<string> ItemSelected;
        private void OnItemSelected(string item)
        {
            // Handlers run on a task started through PlatformInjectionFactory, not inside the sync
            // action, and the null check is made when that task runs.
            PlatformInjectionFactory.TaskRun(()=>
                {
                    if(ItemSelected != null)
                    {
                        ItemSelected(item);
                    }
                });
        }

        private void _HeaderButton_Click(ScreenClickEventArgs obj)
        {
            DoAtSync(() =>
            {
                // A header click while the menu shows closes it, so the header toggles the menu.
                if (_DropdownShowing)
                {
                    CancelSelection();
                    return;
                }

                ShowDropdownMenu();
            });
        }

        private void ShowDropdownMenu()
        {
            var spacing = ScreenLabel.DefaultSpacing(FontSize);
            // The menu is placed one label spacing in from the left and overlaps the header's
            // bottom by the same spacing.
            PlaceChildLiteral(_Menu, new Vector2d(spacing, _HeaderHeight - spacing), AlignmentType.Low, AlignmentType.Low, 10, true);
            _DropdownShowing = true;
        }

        private void CancelSelection()
        {
            // In AlwaysShowing mode the menu is never removed, so outside clicks and item clicks
            // leave it in place.
            if (Mode == DropdownMode.AlwaysShowing) return;

            RemoveChild(_Menu);
            _DropdownShowing = false;
        }
    }
}
