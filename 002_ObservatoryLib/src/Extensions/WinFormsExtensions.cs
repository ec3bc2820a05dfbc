/*
 * Converts Windows Forms input values and event arguments into the library's own MouseEventArgs,
 * KeyEventArgs, KeyPressEventArgs, OEventArgs, MouseButtons and Keys types, and converts the
 * library's Keys back to System.Windows.Forms.Keys. The event-argument converters build a new
 * object from the WinForms one and use the enum converters for their button and key fields, so a
 * mouse event passes through the MouseButtons converter and a key event through the Keys
 * converter. The two key switches are written as mirror images, pairing each library key name with
 * one WinForms name. The class holds no fields, so the methods share no state and can be called in
 * any order.
 */
using ObservatoryLib.Forms;

namespace ObservatoryLib.Extensions
{
    public static class WinFormsExtensions
    {
        /// <summary>
        /// Copies the click count, the X and Y position and the wheel Delta across unchanged and
        /// converts only the button. The coordinates therefore stay in whatever space the WinForms
        /// event used, which for a control's mouse events is that control's client area.
        /// </summary>
        public static MouseEventArgs ToObs(this System.Windows.Forms.MouseEventArgs s)
        {
            // Button goes through the MouseButtons converter below, which turns anything other
            // than a single Left, Middle, Right or None into None. An event for XButton1, or for
            // Left and Right held together, therefore arrives with no button, while Clicks, X, Y
            // and Delta still carry the real values.
            return new MouseEventArgs(s.Button.ToObs(), s.Clicks, s.X, s.Y, s.Delta);
        }

        /// <summary>
        /// Carries over only the key code. The modifier bits in KeyData, the Handled flag and
        /// SuppressKeyPress are not passed to the new object, and a key the converter cannot map
        /// comes out as Keys.None instead of as an exception.
        /// </summary>
        public static KeyEventArgs ToObs(this System.Windows.Forms.KeyEventArgs s)
        {
            // The try exists because the Keys converter throws for any value without a case.
            // Catching the exception here keeps an unmapped key from propagating to whatever
            // raised or handles the event.
            try
            {
                // KeyCode is KeyData with the modifier bits masked off, so Ctrl+C reaches the
                // switch as plain C and matches its case. Passing KeyData instead would send
                // Control | C, which no case matches, so every modified key press would fall to
                // None.
                return new KeyEventArgs(s.KeyCode.ToObs());
            }
            catch (System.Exception)
            {
                // Reached for any exception raised in the try, not only the "impossible key"
                // thrown by the converter. A failure inside the KeyEventArgs constructor is
                // therefore also turned into a None event.
                return new KeyEventArgs(Keys.None);
            }
        }

        /// <summary>
        /// Copies just KeyChar. Because the new object is built from the character alone, it holds
        /// no reference to s, so anything set on it later is not seen by the WinForms event
        /// arguments.
        /// </summary>
        public static KeyPressEventArgs ToObs(this System.Windows.Forms.KeyPressEventArgs s)
        {
            return new KeyPressEventArgs(s.KeyChar);
        }

        /// <summary>
        /// Extension overloads are chosen by the static type at compile time. A WinForms
        /// MouseEventArgs, KeyEventArgs or KeyPressEventArgs held in a System.EventArgs variable
        /// therefore binds to this overload and loses its mouse or key data.
        /// </summary>
        public static OEventArgs ToObs(this System.EventArgs e)
        {
            // The argument is never read. Every call returns a new OEventArgs built with null,
            // whatever e holds, including when e itself is null.
            return new OEventArgs(null);
        }

        /// <summary>
        /// Maps the WinForms MouseButtons flags enum to the library's MouseButtons by exact value
        /// match, never by testing individual bits.
        /// </summary>
        public static MouseButtons ToObs(this System.Windows.Forms.MouseButtons m)
        {
            // Each case matches one exact value, so a combined value such as Left | Right matches
            // none of them and goes to default.
            switch (m)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    return MouseButtons.Left;
                case System.Windows.Forms.MouseButtons.Middle:
                    return MouseButtons.Middle;
                case System.Windows.Forms.MouseButtons.None:
                    return MouseButtons.None;
                case System.Windows.Forms.MouseButtons.Right:
                    return MouseButtons.Right;
                // Default catches XButton1, XButton2 and any combination of buttons, and reports
                // them all as None. A caller that needs those buttons has to read the WinForms
                // value before converting.
                default:
                    return MouseButtons.None;
            }
        }

        /// <summary>
        /// Converts a library key back to the WinForms enum with one case per library name, then
        /// throws if nothing matched. The pairs mirror those in the WinForms-to-library switch
        /// below, so a listed key converted with ToObs and then with ToSystem returns a value equal
        /// to the WinForms value it started from.
        /// </summary>
        public static System.Windows.Forms.Keys ToSystem(this Keys k)
        {
            // Cases run alphabetically by library name, not by value. Where the library and
            // WinForms spell a key differently, the case renames it, and any change to such a
            // rename must be matched in the ToObs switch to keep the round trip intact.
            switch (k)
            {
                case Keys.A: return System.Windows.Forms.Keys.A;
                case Keys.Add: return System.Windows.Forms.Keys.Add;
                case Keys.Alt: return System.Windows.Forms.Keys.Alt;
                case Keys.Apps: return System.Windows.Forms.Keys.Apps;
                case Keys.Attn: return System.Windows.Forms.Keys.Attn;
                case Keys.B: return System.Windows.Forms.Keys.B;
                case Keys.Back: return System.Windows.Forms.Keys.Back;
                case Keys.BrowserBack: return System.Windows.Forms.Keys.BrowserBack;
                case Keys.BrowserFavorites: return System.Windows.Forms.Keys.BrowserFavorites;
                case Keys.BrowserForward: return System.Windows.Forms.Keys.BrowserForward;
                case Keys.BrowserHome: return System.Windows.Forms.Keys.BrowserHome;
                case Keys.BrowserRefresh: return System.Windows.Forms.Keys.BrowserRefresh;
                case Keys.BrowserSearch: return System.Windows.Forms.Keys.BrowserSearch;
                case Keys.BrowserStop: return System.Windows.Forms.Keys.BrowserStop;
                case Keys.C: return System.Windows.Forms.Keys.C;
                case Keys.Cancel: return System.Windows.Forms.Keys.Cancel;
                case Keys.Capital: return System.Windows.Forms.Keys.Capital;
                case Keys.Clear: return System.Windows.Forms.Keys.Clear;
                case Keys.Control: return System.Windows.Forms.Keys.Control;
                case Keys.ControlKey: return System.Windows.Forms.Keys.ControlKey;
                case Keys.Crsel: return System.Windows.Forms.Keys.Crsel;
                case Keys.D: return System.Windows.Forms.Keys.D;
                case Keys.D0: return System.Windows.Forms.Keys.D0;
                case Keys.D1: return System.Windows.Forms.Keys.D1;
                case Keys.D2: return System.Windows.Forms.Keys.D2;
                case Keys.D3: return System.Windows.Forms.Keys.D3;
                case Keys.D4: return System.Windows.Forms.Keys.D4;
                case Keys.D5: return System.Windows.Forms.Keys.D5;
                case Keys.D6: return System.Windows.Forms.Keys.D6;
                case Keys.D7: return System.Windows.Forms.Keys.D7;
                case Keys.D8: return System.Windows.Forms.Keys.D8;
                case Keys.D9: return System.Windows.Forms.Keys.D9;
                case Keys.Decimal: return System.Windows.Forms.Keys.Decimal;
                case Keys.Delete: return System.Windows.Forms.Keys.Delete;
                case Keys.Divide: return System.Windows.Forms.Keys.Divide;
                case Keys.Down: return System.Windows.Forms.Keys.Down;
                case Keys.E: return System.Windows.Forms.Keys.E;
                case Keys.End: return System.Windows.Forms.Keys.End;
                // Library Enter maps to Return. WinForms Return and Enter share one value, so the
                // result also compares equal to System.Windows.Forms.Keys.Enter.
                case Keys.Enter: return System.Windows.Forms.Keys.Return;
                case Keys.EraseEof: return System.Windows.Forms.Keys.EraseEof;
                case Keys.Escape: return System.Windows.Forms.Keys.Escape;
                case Keys.Execute: return System.Windows.Forms.Keys.Execute;
                case Keys.Exsel: return System.Windows.Forms.Keys.Exsel;
                case Keys.F: return System.Windows.Forms.Keys.F;
                case Keys.F1: return System.Windows.Forms.Keys.F1;
                case Keys.F10: return System.Windows.Forms.Keys.F10;
                case Keys.F11: return System.Windows.Forms.Keys.F11;
                case Keys.F12: return System.Windows.Forms.Keys.F12;
                case Keys.F13: return System.Windows.Forms.Keys.F13;
                case Keys.F14: return System.Windows.Forms.Keys.F14;
                case Keys.F15: return System.Windows.Forms.Keys.F15;
                case Keys.F16: return System.Windows.Forms.Keys.F16;
                case Keys.F17: return System.Windows.Forms.Keys.F17;
                case Keys.F18: return System.Windows.Forms.Keys.F18;
                case Keys.F19: return System.Windows.Forms.Keys.F19;
                case Keys.F2: return System.Windows.Forms.Keys.F2;
                case Keys.F20: return System.Windows.Forms.Keys.F20;
                case Keys.F21: return System.Windows.Forms.Keys.F21;
                case Keys.F22: return System.Windows.Forms.Keys.F22;
                case Keys.F23: return System.Windows.Forms.Keys.F23;
                case Keys.F24: return System.Windows.Forms.Keys.F24;
                case Keys.F3: return System.Windows.Forms.Keys.F3;
                case Keys.F4: return System.Windows.Forms.Keys.F4;
                case Keys.F5: return System.Windows.Forms.Keys.F5;
                case Keys.F6: return System.Windows.Forms.Keys.F6;
                case Keys.F7: return System.Windows.Forms.Keys.F7;
                case Keys.F8: return System.Windows.Forms.Keys.F8;
                case Keys.F9: return System.Windows.Forms.Keys.F9;
                case Keys.FinalMode: return System.Windows.Forms.Keys.FinalMode;
                case Keys.G: return System.Windows.Forms.Keys.G;
                case Keys.H: return System.Windows.Forms.Keys.H;
                // HanguelMode maps to KanaMode. In WinForms, KanaMode shares its value with
                // HanguelMode and HangulMode, so the result compares equal to any of those three
                // names.
                case Keys.HanguelMode: return System.Windows.Forms.Keys.KanaMode;
                case Keys.HanjaMode: return System.Windows.Forms.Keys.HanjaMode;
                case Keys.Help: return System.Windows.Forms.Keys.Help;
                case Keys.Home: return System.Windows.Forms.Keys.Home;
                case Keys.I: return System.Windows.Forms.Keys.I;
                case Keys.IMEAccept: return System.Windows.Forms.Keys.IMEAccept;
                case Keys.IMEConvert: return System.Windows.Forms.Keys.IMEConvert;
                case Keys.IMEModeChange: return System.Windows.Forms.Keys.IMEModeChange;
                case Keys.IMENonconvert: return System.Windows.Forms.Keys.IMENonconvert;
                case Keys.Insert: return System.Windows.Forms.Keys.Insert;
                case Keys.J: return System.Windows.Forms.Keys.J;
                case Keys.JunjaMode: return System.Windows.Forms.Keys.JunjaMode;
                case Keys.K: return System.Windows.Forms.Keys.K;
                // In WinForms, KeyCode is a bit mask and not a key, yet it is mapped like any
                // other value here and in ToObs, so the mask travels through both converters
                // unchanged.
                case Keys.KeyCode: return System.Windows.Forms.Keys.KeyCode;
                case Keys.L: return System.Windows.Forms.Keys.L;
                case Keys.LaunchApplication1: return System.Windows.Forms.Keys.LaunchApplication1;
                case Keys.LaunchApplication2: return System.Windows.Forms.Keys.LaunchApplication2;
                case Keys.LaunchMail: return System.Windows.Forms.Keys.LaunchMail;
                case Keys.LButton: return System.Windows.Forms.Keys.LButton;
                case Keys.LControlKey: return System.Windows.Forms.Keys.LControlKey;
                case Keys.Left: return System.Windows.Forms.Keys.Left;
                case Keys.LineFeed: return System.Windows.Forms.Keys.LineFeed;
                case Keys.LMenu: return System.Windows.Forms.Keys.LMenu;
                case Keys.LShiftKey: return System.Windows.Forms.Keys.LShiftKey;
                case Keys.LWin: return System.Windows.Forms.Keys.LWin;
                case Keys.M: return System.Windows.Forms.Keys.M;
                case Keys.MButton: return System.Windows.Forms.Keys.MButton;
                case Keys.MediaNextTrack: return System.Windows.Forms.Keys.MediaNextTrack;
                case Keys.MediaPlayPause: return System.Windows.Forms.Keys.MediaPlayPause;
                case Keys.MediaPreviousTrack: return System.Windows.Forms.Keys.MediaPreviousTrack;
                case Keys.MediaStop: return System.Windows.Forms.Keys.MediaStop;
                case Keys.Menu: return System.Windows.Forms.Keys.Menu;
                // Modifiers is likewise the WinForms mask covering the modifier flags. It maps
                // only when passed on its own, never as part of a combined key value.
                case Keys.Modifiers: return System.Windows.Forms.Keys.Modifiers;
                case Keys.Multiply: return System.Windows.Forms.Keys.Multiply;
                case Keys.N: return System.Windows.Forms.Keys.N;
                // No case here is named PageDown. The WinForms Next value is the one that equals
                // PageDown, so Next is the library name that reaches it.
                case Keys.Next: return System.Windows.Forms.Keys.Next;
                case Keys.NoName: return System.Windows.Forms.Keys.NoName;
                case Keys.None: return System.Windows.Forms.Keys.None;
                case Keys.NumLock: return System.Windows.Forms.Keys.NumLock;
                case Keys.NumPad0: return System.Windows.Forms.Keys.NumPad0;
                case Keys.NumPad1: return System.Windows.Forms.Keys.NumPad1;
                case Keys.NumPad2: return System.Windows.Forms.Keys.NumPad2;
                case Keys.NumPad3: return System.Windows.Forms.Keys.NumPad3;
                case Keys.NumPad4: return System.Windows.Forms.Keys.NumPad4;
                case Keys.NumPad5: return System.Windows.Forms.Keys.NumPad5;
                case Keys.NumPad6: return System.Windows.Forms.Keys.NumPad6;
                case Keys.NumPad7: return System.Windows.Forms.Keys.NumPad7;
                case Keys.NumPad8: return System.Windows.Forms.Keys.NumPad8;
                case Keys.NumPad9: return System.Windows.Forms.Keys.NumPad9;
                case Keys.O: return System.Windows.Forms.Keys.O;
                // The numbered OEM keys Oem1 to Oem7 and Oem102 map to the WinForms descriptive
                // names, for example Oem1 to OemSemicolon, which shares its value with WinForms
                // Oem1. Oem8 has no descriptive name and keeps its own.
                case Keys.Oem1: return System.Windows.Forms.Keys.OemSemicolon;
                case Keys.Oem102: return System.Windows.Forms.Keys.OemBackslash;
                case Keys.Oem2: return System.Windows.Forms.Keys.OemQuestion;
                case Keys.Oem3: return System.Windows.Forms.Keys.Oemtilde;
                case Keys.Oem4: return System.Windows.Forms.Keys.OemOpenBrackets;
                case Keys.Oem5: return System.Windows.Forms.Keys.OemPipe;
                case Keys.Oem6: return System.Windows.Forms.Keys.OemCloseBrackets;
                case Keys.Oem7: return System.Windows.Forms.Keys.OemQuotes;
                case Keys.Oem8: return System.Windows.Forms.Keys.Oem8;
                case Keys.OemClear: return System.Windows.Forms.Keys.OemClear;
                case Keys.OemComma: return System.Windows.Forms.Keys.Oemcomma;
                case Keys.OemMinus: return System.Windows.Forms.Keys.OemMinus;
                case Keys.OemPeriod: return System.Windows.Forms.Keys.OemPeriod;
                case Keys.OemPlus: return System.Windows.Forms.Keys.Oemplus;
                case Keys.P: return System.Windows.Forms.Keys.P;
                case Keys.Pa1: return System.Windows.Forms.Keys.Pa1;
                case Keys.Packet: return System.Windows.Forms.Keys.Packet;
                // PageUp maps to Prior, the WinForms name that shares its value with PageUp.
                case Keys.PageUp: return System.Windows.Forms.Keys.Prior;
                case Keys.Pause: return System.Windows.Forms.Keys.Pause;
                case Keys.Play: return System.Windows.Forms.Keys.Play;
                case Keys.Print: return System.Windows.Forms.Keys.Print;
                // PrintScreen maps to Snapshot, which WinForms also exposes as PrintScreen under
                // the same value.
                case Keys.PrintScreen: return System.Windows.Forms.Keys.Snapshot;
                case Keys.ProcessKey: return System.Windows.Forms.Keys.ProcessKey;
                case Keys.Q: return System.Windows.Forms.Keys.Q;
                case Keys.R: return System.Windows.Forms.Keys.R;
                case Keys.RButton: return System.Windows.Forms.Keys.RButton;
                case Keys.RControlKey: return System.Windows.Forms.Keys.RControlKey;
                case Keys.Right: return System.Windows.Forms.Keys.Right;
                case Keys.RMenu: return System.Windows.Forms.Keys.RMenu;
                case Keys.RShiftKey: return System.Windows.Forms.Keys.RShiftKey;
                case Keys.RWin: return System.Windows.Forms.Keys.RWin;
                case Keys.S: return System.Windows.Forms.Keys.S;
                case Keys.Scroll: return System.Windows.Forms.Keys.Scroll;
                case Keys.Select: return System.Windows.Forms.Keys.Select;
                case Keys.SelectMedia: return System.Windows.Forms.Keys.SelectMedia;
                case Keys.Separator: return System.Windows.Forms.Keys.Separator;
                // Shift is the modifier flag that WinForms combines into KeyData, while ShiftKey
                // on the next line is the key itself. They are distinct values, and each maps only
                // to its own counterpart.
                case Keys.Shift: return System.Windows.Forms.Keys.Shift;
                case Keys.ShiftKey: return System.Windows.Forms.Keys.ShiftKey;
                case Keys.Sleep: return System.Windows.Forms.Keys.Sleep;
                case Keys.Space: return System.Windows.Forms.Keys.Space;
                case Keys.Subtract: return System.Windows.Forms.Keys.Subtract;
                case Keys.T: return System.Windows.Forms.Keys.T;
                case Keys.Tab: return System.Windows.Forms.Keys.Tab;
                case Keys.U: return System.Windows.Forms.Keys.U;
                case Keys.Up: return System.Windows.Forms.Keys.Up;
                case Keys.V: return System.Windows.Forms.Keys.V;
                case Keys.VolumeDown: return System.Windows.Forms.Keys.VolumeDown;
                case Keys.VolumeMute: return System.Windows.Forms.Keys.VolumeMute;
                case Keys.VolumeUp: return System.Windows.Forms.Keys.VolumeUp;
                case Keys.W: return System.Windows.Forms.Keys.W;
                case Keys.X: return System.Windows.Forms.Keys.X;
                case Keys.XButton1: return System.Windows.Forms.Keys.XButton1;
                case Keys.XButton2: return System.Windows.Forms.Keys.XButton2;
                case Keys.Y: return System.Windows.Forms.Keys.Y;
                case Keys.Z: return System.Windows.Forms.Keys.Z;
                case Keys.Zoom: return System.Windows.Forms.Keys.Zoom;
            }
            // Reached for any library value with no case above, including a combination of flags
            // such as Shift with a letter. Nothing in this class catches exceptions from ToSystem,
            // so its callers receive this exception directly.
            throw new System.Exception("impossible key");
        }

        /// <summary>
        /// Converts a WinForms key to the library's key. Each WinForms value can appear only once
        /// as a case label, so where WinForms gives one value several names, the switch lists one
        /// of them and the others still match it.
        /// </summary>
        public static Keys ToObs(this System.Windows.Forms.Keys k)
        {
            // Case labels compare values, not names, so a key arriving as PageDown hits the Next
            // case, CapsLock hits Capital and KanjiMode hits HanjaMode. C# rejects two labels with
            // the same value, so adding a case for one of those alias names would not compile.
            switch (k)
            {
                case System.Windows.Forms.Keys.A: return Keys.A;
                case System.Windows.Forms.Keys.Add: return Keys.Add;
                // Alt, like Shift and Control, is a modifier flag and matches only when it arrives
                // alone. A KeyData value such as Alt | F4 has no case and reaches the throw at the
                // end, which is why the KeyEventArgs converter passes KeyCode.
                case System.Windows.Forms.Keys.Alt: return Keys.Alt;
                case System.Windows.Forms.Keys.Apps: return Keys.Apps;
                case System.Windows.Forms.Keys.Attn: return Keys.Attn;
                case System.Windows.Forms.Keys.B: return Keys.B;
                case System.Windows.Forms.Keys.Back: return Keys.Back;
                case System.Windows.Forms.Keys.BrowserBack: return Keys.BrowserBack;
                case System.Windows.Forms.Keys.BrowserFavorites: return Keys.BrowserFavorites;
                case System.Windows.Forms.Keys.BrowserForward: return Keys.BrowserForward;
                case System.Windows.Forms.Keys.BrowserHome: return Keys.BrowserHome;
                case System.Windows.Forms.Keys.BrowserRefresh: return Keys.BrowserRefresh;
                case System.Windows.Forms.Keys.BrowserSearch: return Keys.BrowserSearch;
                case System.Windows.Forms.Keys.BrowserStop: return Keys.BrowserStop;
                case System.Windows.Forms.Keys.C: return Keys.C;
                case System.Windows.Forms.Keys.Cancel: return Keys.Cancel;
                case System.Windows.Forms.Keys.Capital: return Keys.Capital;
                case System.Windows.Forms.Keys.Clear: return Keys.Clear;
                case System.Windows.Forms.Keys.Control: return Keys.Control;
                case System.Windows.Forms.Keys.ControlKey: return Keys.ControlKey;
                case System.Windows.Forms.Keys.Crsel: return Keys.Crsel;
                case System.Windows.Forms.Keys.D: return Keys.D;
                case System.Windows.Forms.Keys.D0: return Keys.D0;
                case System.Windows.Forms.Keys.D1: return Keys.D1;
                case System.Windows.Forms.Keys.D2: return Keys.D2;
                case System.Windows.Forms.Keys.D3: return Keys.D3;
                case System.Windows.Forms.Keys.D4: return Keys.D4;
                case System.Windows.Forms.Keys.D5: return Keys.D5;
                case System.Windows.Forms.Keys.D6: return Keys.D6;
                case System.Windows.Forms.Keys.D7: return Keys.D7;
                case System.Windows.Forms.Keys.D8: return Keys.D8;
                case System.Windows.Forms.Keys.D9: return Keys.D9;
                case System.Windows.Forms.Keys.Decimal: return Keys.Decimal;
                case System.Windows.Forms.Keys.Delete: return Keys.Delete;
                case System.Windows.Forms.Keys.Divide: return Keys.Divide;
                case System.Windows.Forms.Keys.Down: return Keys.Down;
                case System.Windows.Forms.Keys.E: return Keys.E;
                case System.Windows.Forms.Keys.End: return Keys.End;
                // Return and Enter are one WinForms value, so a key reported under either name
                // becomes the library's Enter. This reverses the Enter case in ToSystem.
                case System.Windows.Forms.Keys.Return: return Keys.Enter;
                case System.Windows.Forms.Keys.EraseEof: return Keys.EraseEof;
                case System.Windows.Forms.Keys.Escape: return Keys.Escape;
                case System.Windows.Forms.Keys.Execute: return Keys.Execute;
                case System.Windows.Forms.Keys.Exsel: return Keys.Exsel;
                case System.Windows.Forms.Keys.F: return Keys.F;
                case System.Windows.Forms.Keys.F1: return Keys.F1;
                case System.Windows.Forms.Keys.F10: return Keys.F10;
                case System.Windows.Forms.Keys.F11: return Keys.F11;
                case System.Windows.Forms.Keys.F12: return Keys.F12;
                case System.Windows.Forms.Keys.F13: return Keys.F13;
                case System.Windows.Forms.Keys.F14: return Keys.F14;
                case System.Windows.Forms.Keys.F15: return Keys.F15;
                case System.Windows.Forms.Keys.F16: return Keys.F16;
                case System.Windows.Forms.Keys.F17: return Keys.F17;
                case System.Windows.Forms.Keys.F18: return Keys.F18;
                case System.Windows.Forms.Keys.F19: return Keys.F19;
                case System.Windows.Forms.Keys.F2: return Keys.F2;
                case System.Windows.Forms.Keys.F20: return Keys.F20;
                case System.Windows.Forms.Keys.F21: return Keys.F21;
                case System.Windows.Forms.Keys.F22: return Keys.F22;
                case System.Windows.Forms.Keys.F23: return Keys.F23;
                case System.Windows.Forms.Keys.F24: return Keys.F24;
                case System.Windows.Forms.Keys.F3: return Keys.F3;
                case System.Windows.Forms.Keys.F4: return Keys.F4;
                case System.Windows.Forms.Keys.F5: return Keys.F5;
                case System.Windows.Forms.Keys.F6: return Keys.F6;
                case System.Windows.Forms.Keys.F7: return Keys.F7;
                case System.Windows.Forms.Keys.F8: return Keys.F8;
                case System.Windows.Forms.Keys.F9: return Keys.F9;
                case System.Windows.Forms.Keys.FinalMode: return Keys.FinalMode;
                case System.Windows.Forms.Keys.G: return Keys.G;
                case System.Windows.Forms.Keys.H: return Keys.H;
                // KanaMode is the WinForms value also named HanguelMode and HangulMode, and all
                // three become the library's HanguelMode.
                case System.Windows.Forms.Keys.KanaMode: return Keys.HanguelMode;
                case System.Windows.Forms.Keys.HanjaMode: return Keys.HanjaMode;
                case System.Windows.Forms.Keys.Help: return Keys.Help;
                case System.Windows.Forms.Keys.Home: return Keys.Home;
                case System.Windows.Forms.Keys.I: return Keys.I;
                case System.Windows.Forms.Keys.IMEAccept: return Keys.IMEAccept;
                case System.Windows.Forms.Keys.IMEConvert: return Keys.IMEConvert;
                case System.Windows.Forms.Keys.IMEModeChange: return Keys.IMEModeChange;
                case System.Windows.Forms.Keys.IMENonconvert: return Keys.IMENonconvert;
                case System.Windows.Forms.Keys.Insert: return Keys.Insert;
                case System.Windows.Forms.Keys.J: return Keys.J;
                case System.Windows.Forms.Keys.JunjaMode: return Keys.JunjaMode;
                case System.Windows.Forms.Keys.K: return Keys.K;
                case System.Windows.Forms.Keys.KeyCode: return Keys.KeyCode;
                case System.Windows.Forms.Keys.L: return Keys.L;
                case System.Windows.Forms.Keys.LaunchApplication1: return Keys.LaunchApplication1;
                case System.Windows.Forms.Keys.LaunchApplication2: return Keys.LaunchApplication2;
                case System.Windows.Forms.Keys.LaunchMail: return Keys.LaunchMail;
                case System.Windows.Forms.Keys.LButton: return Keys.LButton;
                case System.Windows.Forms.Keys.LControlKey: return Keys.LControlKey;
                case System.Windows.Forms.Keys.Left: return Keys.Left;
                case System.Windows.Forms.Keys.LineFeed: return Keys.LineFeed;
                case System.Windows.Forms.Keys.LMenu: return Keys.LMenu;
                case System.Windows.Forms.Keys.LShiftKey: return Keys.LShiftKey;
                case System.Windows.Forms.Keys.LWin: return Keys.LWin;
                case System.Windows.Forms.Keys.M: return Keys.M;
                case System.Windows.Forms.Keys.MButton: return Keys.MButton;
                case System.Windows.Forms.Keys.MediaNextTrack: return Keys.MediaNextTrack;
                case System.Windows.Forms.Keys.MediaPlayPause: return Keys.MediaPlayPause;
                case System.Windows.Forms.Keys.MediaPreviousTrack: return Keys.MediaPreviousTrack;
                case System.Windows.Forms.Keys.MediaStop: return Keys.MediaStop;
                case System.Windows.Forms.Keys.Menu: return Keys.Menu;
                case System.Windows.Forms.Keys.Modifiers: return Keys.Modifiers;
                case System.Windows.Forms.Keys.Multiply: return Keys.Multiply;
                case System.Windows.Forms.Keys.N: return Keys.N;
                case System.Windows.Forms.Keys.Next: return Keys.Next;
                case System.Windows.Forms.Keys.NoName: return Keys.NoName;
                // None maps to None, so a genuine None key looks the same as the None that the
                // KeyEventArgs converter substitutes after an exception.
                case System.Windows.Forms.Keys.None: return Keys.None;
                case System.Windows.Forms.Keys.NumLock: return Keys.NumLock;
                case System.Windows.Forms.Keys.NumPad0: return Keys.NumPad0;
                case System.Windows.Forms.Keys.NumPad1: return Keys.NumPad1;
                case System.Windows.Forms.Keys.NumPad2: return Keys.NumPad2;
                case System.Windows.Forms.Keys.NumPad3: return Keys.NumPad3;
                case System.Windows.Forms.Keys.NumPad4: return Keys.NumPad4;
                case System.Windows.Forms.Keys.NumPad5: return Keys.NumPad5;
                case System.Windows.Forms.Keys.NumPad6: return Keys.NumPad6;
                case System.Windows.Forms.Keys.NumPad7: return Keys.NumPad7;
                case System.Windows.Forms.Keys.NumPad8: return Keys.NumPad8;
                case System.Windows.Forms.Keys.NumPad9: return Keys.NumPad9;
                case System.Windows.Forms.Keys.O: return Keys.O;
                // The WinForms descriptive OEM names map back to the library's numbered Oem names,
                // reversing the renames in ToSystem. WinForms Oem1 and OemSemicolon share one
                // value, so either name reaches this case.
                case System.Windows.Forms.Keys.OemSemicolon: return Keys.Oem1;
                case System.Windows.Forms.Keys.OemBackslash: return Keys.Oem102;
                case System.Windows.Forms.Keys.OemQuestion: return Keys.Oem2;
                case System.Windows.Forms.Keys.Oemtilde: return Keys.Oem3;
                case System.Windows.Forms.Keys.OemOpenBrackets: return Keys.Oem4;
                case System.Windows.Forms.Keys.OemPipe: return Keys.Oem5;
                case System.Windows.Forms.Keys.OemCloseBrackets: return Keys.Oem6;
                case System.Windows.Forms.Keys.OemQuotes: return Keys.Oem7;
                case System.Windows.Forms.Keys.Oem8: return Keys.Oem8;
                case System.Windows.Forms.Keys.OemClear: return Keys.OemClear;
                case System.Windows.Forms.Keys.Oemcomma: return Keys.OemComma;
                case System.Windows.Forms.Keys.OemMinus: return Keys.OemMinus;
                case System.Windows.Forms.Keys.OemPeriod: return Keys.OemPeriod;
                case System.Windows.Forms.Keys.Oemplus: return Keys.OemPlus;
                case System.Windows.Forms.Keys.P: return Keys.P;
                case System.Windows.Forms.Keys.Pa1: return Keys.Pa1;
                case System.Windows.Forms.Keys.Packet: return Keys.Packet;
                // Prior also carries the WinForms name PageUp, so either name reaches this case
                // and becomes the library's PageUp.
                case System.Windows.Forms.Keys.Prior: return Keys.PageUp;
                case System.Windows.Forms.Keys.Pause: return Keys.Pause;
                case System.Windows.Forms.Keys.Play: return Keys.Play;
                case System.Windows.Forms.Keys.Print: return Keys.Print;
                // Snapshot is the WinForms value also named PrintScreen, and both names become the
                // library's PrintScreen.
                case System.Windows.Forms.Keys.Snapshot: return Keys.PrintScreen;
                case System.Windows.Forms.Keys.ProcessKey: return Keys.ProcessKey;
                case System.Windows.Forms.Keys.Q: return Keys.Q;
                case System.Windows.Forms.Keys.R: return Keys.R;
                case System.Windows.Forms.Keys.RButton: return Keys.RButton;
                case System.Windows.Forms.Keys.RControlKey: return Keys.RControlKey;
                case System.Windows.Forms.Keys.Right: return Keys.Right;
                case System.Windows.Forms.Keys.RMenu: return Keys.RMenu;
                case System.Windows.Forms.Keys.RShiftKey: return Keys.RShiftKey;
                case System.Windows.Forms.Keys.RWin: return Keys.RWin;
                case System.Windows.Forms.Keys.S: return Keys.S;
                case System.Windows.Forms.Keys.Scroll: return Keys.Scroll;
                case System.Windows.Forms.Keys.Select: return Keys.Select;
                case System.Windows.Forms.Keys.SelectMedia: return Keys.SelectMedia;
                case System.Windows.Forms.Keys.Separator: return Keys.Separator;
                case System.Windows.Forms.Keys.Shift: return Keys.Shift;
                case System.Windows.Forms.Keys.ShiftKey: return Keys.ShiftKey;
                case System.Windows.Forms.Keys.Sleep: return Keys.Sleep;
                case System.Windows.Forms.Keys.Space: return Keys.Space;
                case System.Windows.Forms.Keys.Subtract: return Keys.Subtract;
                case System.Windows.Forms.Keys.T: return Keys.T;
                case System.Windows.Forms.Keys.Tab: return Keys.Tab;
                case System.Windows.Forms.Keys.U: return Keys.U;
                case System.Windows.Forms.Keys.Up: return Keys.Up;
                case System.Windows.Forms.Keys.V: return Keys.V;
                case System.Windows.Forms.Keys.VolumeDown: return Keys.VolumeDown;
                case System.Windows.Forms.Keys.VolumeMute: return Keys.VolumeMute;
                case System.Windows.Forms.Keys.VolumeUp: return Keys.VolumeUp;
                case System.Windows.Forms.Keys.W: return Keys.W;
                case System.Windows.Forms.Keys.X: return Keys.X;
                case System.Windows.Forms.Keys.XButton1: return Keys.XButton1;
                case System.Windows.Forms.Keys.XButton2: return Keys.XButton2;
                case System.Windows.Forms.Keys.Y: return Keys.Y;
                case System.Windows.Forms.Keys.Z: return Keys.Z;
                case System.Windows.Forms.Keys.Zoom: return Keys.Zoom;
            }
            // Any WinForms value without a case ends here, for example a key combined with a
            // modifier flag or a number cast to Keys that no case lists. The KeyEventArgs
            // converter catches this and substitutes None, while direct callers receive the
            // exception.
            throw new System.Exception("impossible key");
        }
    }

}
