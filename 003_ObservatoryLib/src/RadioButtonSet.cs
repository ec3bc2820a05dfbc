/*
 * Keeps a group of radio buttons mutually exclusive: the non-generic set checks the chosen button,
 * unchecks all others and raises ItemSelected. The generic set wraps one of these, pairs each
 * button with a unique label value, and re-raises each selection together with that label. Each
 * class guards its state with its own lock object.
 */
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    // this one is generic in regards to the type of label
    public class RadioButtonSet<T>
    {
        public event Action<T, IRadioButton> ItemSelected;
        RadioButtonSet _Set = new RadioButtonSet();
        UniqueDictionary<IRadioButton, T> _Items = new UniqueDictionary<IRadioButton, T>();

        object _Baton = new object();

        public RadioButtonSet()
        {
            _Set.ItemSelected += _Set_ItemSelected;
        }

        private void _Set_ItemSelected(IRadioButton item)
        {
            lock (_Baton)
            {
                var v = _Items.Value(item);
                ItemSelected?.Invoke(v, item);
            }
        }

        public void Add(IRadioButton item, T label)
        {
            lock (_Baton)
            {
                _Set.Add(item);
                _Items.Add(item, label);
            }            
        }
        public Tuple<T, IRadioButton> CurrentSelectedItem()
        {
            lock (_Baton)
            {
                var p = _Set.CurrentSelectedItem();
                if (p == null) return null;
                return Tuple.Create(_Items.Value(p), p);
            }
        }
        /// <summary>
        /// Looks up the button paired with the label and selects it through the inner set.
        /// </summary>
        public void SetSelectedItem(T label)
        {
            lock (_Baton)
            {
                var v = _Items.Key(label);
                _Set.SetSelectedItem(v);
            }
        }
    }
    public class RadioButtonSet
    {
        public event Action<IRadioButton> ItemSelected;
        object _Baton = new object();
        public List<IRadioButton> Buttons = new List<IRadioButton>();
        
        public RadioButtonSet(params IRadioButton[] buttons)
        {
            lock (_Baton)
                foreach (var i in buttons) Add(i);
        }
        /// <summary>
        /// A new button is forced unchecked if another is already checked, so adding never leaves
        /// two checked; if none is checked, the new button keeps its state.
        /// </summary>
        public void Add(IRadioButton button)
        {
            lock (_Baton)
            {
                if (Buttons.Any(i => i.IsChecked))
                    button.SetIsChecked(false);
                Buttons.Add(button);
                button.Checked += b => button_Clicked(button);
            }
        }
        /// <summary>
        /// ItemSelected is raised with BeginInvoke, which returns without waiting for handlers.
        /// Null entries in Buttons are skipped.
        /// </summary>
        private void button_Clicked(IRadioButton button)
        {
            lock (_Baton)
            {
                button.SetIsChecked(true);
                ItemSelected?.BeginInvoke(button, null, null);
                foreach (var i in Buttons)
                {
                    if (i == null)
                        continue;
                    else if (i != button)
                        i.SetIsChecked(false);
                }
            }
        }
        public IRadioButton CurrentSelectedItem()
        {
            lock (_Baton)
            {
                var opts = Buttons.Where(i => i.IsChecked).ToArray();
                // Returns null when no button, or more than one, is checked.
                return opts.Length == 1 ? opts[0] : null;
            }
        }
        /// <summary>
        /// Goes through the same path as a user check, so it also raises ItemSelected; the nested
        /// lock is reentrant on the same thread.
        /// </summary>
        public void SetSelectedItem(IRadioButton button)
        {
            lock (_Baton)
            {
                button_Clicked(button);
            }
        }
    }
}
