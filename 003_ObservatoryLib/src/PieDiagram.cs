/*
 * Draws an interactive pie chart inside a screen stage, turning positive-valued slices into filled
 * triangle fans on layer 1 and black outlines on layer 2 of one ScreenDrawing. Each slice keeps a
 * visibility flag in Slices and a fixed Name from _SliceIds; mouse events arrive as ids, are
 * mapped back to slices, and raise HoveredOnSlice or ClickedOnSlice before a redraw. ShowHideSlice
 * animates a slice between its real value and a zero-valued copy with a 0.4 second tween, and
 * commits the flag only when the tween ends. Most work is deferred through DoAtSync, and show/hide
 * requests made during a tween wait in a queue, one released per finished tween.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class PieDiagram : ScreenStage
    {
        /// <summary>
        /// Arc points shared among visible slices in proportion to their share, with at least one
        /// per slice; a slice holding 10% gets 50.
        /// </summary>
        private const int NumPoints = 500;

        /// <summary>
        /// Maps each slice to whether it is shown; its order sets the order of slices around the
        /// circle.
        /// </summary>
        public OrderedDictionary<PieSlice, bool> Slices { get; private set; }

        public event Action<PieSlice> HoveredOnSlice;

        public event Action<PieSlice> ClickedOnSlice;

        private void OnHoveredOnSlice(PieSlice slice)
        {
            if (HoveredOnSlice != null)
            {
                HoveredOnSlice.Invoke(slice);
            }
        }

        private void OnClickedOnSlice(PieSlice slice)
        {
            if (ClickedOnSlice != null)
            {
                ClickedOnSlice.Invoke(slice);
            }
        }

        /// <summary>
        /// One Name per slice, used as the drawing name of its shapes and looked up both ways so
        /// mouse-event ids can be turned back into slices.
        /// </summary>
        private UniqueDictionary<PieSlice, Name> _SliceIds = new UniqueDictionary<PieSlice, Name>();
        public ScreenDrawing _Drawing = new ScreenDrawing(8, 2, null, false);
        /// <summary>
        /// Stays null until WasAddedToSync, which is why UpdateDrawing checks for null.
        /// </summary>
        private TweenManager _Tween;
        /// <summary>
        /// Guards _OnTweenComplete, which DoAfterTween fills and OnTweenComplete drains.
        /// </summary>
        private object _TweenLock = new object();
        private Queue<Action> _OnTweenComplete = new Queue<Action>();
        /// <summary>
        /// Hovered slice, drawn brightened by GetSliceSpecs; PieSlice.None when nothing is hovered.
        /// </summary>
        private PieSlice _ActiveSlice = PieSlice.None;
        /// <summary>
        /// Centre and full radius are both 0.5, so a fully shown pie spans the unit square.
        /// </summary>
        private double _Scale = 0.5;

        public PieDiagram(List<PieSlice> slices)
            : base(null)
        {
            _Drawing.SyncableName = "pie";
            _Drawing.SetIsStretchy(true);

            // Every total later used as a divisor is therefore positive; an empty list passes this
            // check and is rejected by the next one.
            if (slices.Any(i => i.Value <= 0))
            {
                throw new Exception("Cannot add pie slice with value <= 0");
            }

            if (slices.Count == 0)
            {
                throw new Exception("Must be at least one slice to make a pie!");
            }

            // The drawing fills the whole stage, and aspect ratio 1 keeps the pie circular.
            PlaceChildFractional(_Drawing, new Vector2d(0, 0), new Vector2d(1, 1));
            SetAspectRatio(1);

            Slices = new OrderedDictionary<PieSlice, bool>();
            foreach (PieSlice slice in slices)
            {
                Slices.Add(slice, true);
            }

            for (int i = 0; i < Slices.Count; i++)
            {
                _SliceIds.Add(slices[i], Actions.PickNames.Auto(i).Name);
            }

            // MouseMoveOccurred clears the hover; MouseMoveReceived sets it when the event id
            // belongs to a slice.
            Actions.MouseMoveReceived += Actions_MouseMoveReceived;
            Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
            Actions.Click += Actions_Click;

            DoAtSync(delegate
            {
                UpdateDrawing();
            });

            DoAtSync(delegate
            {
                OnTitleUpdated();
            });
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);

                // Built here because it needs the sync's Baton.
                _Tween = new TweenManager(sync.Baton, false);
            }
        }

        /// <summary>
        /// Tweens advance under the same lock as the rest of synchronization.
        /// </summary>
        public override void Synchronize()
        {
            lock (_Baton)
            {
                base.Synchronize();

                if (_Tween != null)
                {
                    _Tween.Synchronize();
                }
            }
        }

        /// <summary>
        /// Runs the action at sync right away if no tween is active, otherwise queues it until
        /// OnTweenComplete releases it.
        /// </summary>
        private void DoAfterTween(Action a)
        {
            DoAtSync(delegate
            {
                bool doNow = false;
                lock (_TweenLock)
                {
                    if (_Tween.IsActive)
                    {
                        _OnTweenComplete.Enqueue(a);
                    }
                    else
                    {
                        doNow = true;
                    }
                }

                if (doNow)
                {
                    a();
                }
            });
        }

        /// <summary>
        /// Hooked to each tween's OnComplete and releases at most one queued action; every queued
        /// action comes from ShowHideSlice and enqueues its own tween, whose completion releases
        /// the next, so requests run in order.
        /// </summary>
        private void OnTweenComplete()
        {
            Action a = null;
            lock (_TweenLock)
            {
                if (_OnTweenComplete.Count > 0)
                {
                    a = _OnTweenComplete.Dequeue();
                }
            }

            if (a != null)
            {
                DoAtSync(a);
            }
        }
        
        public event Action<string> TitleUpdated;

        private void OnTitleUpdated()
        {
            // With values 2, 3 and 5 and the 5 hidden, the default title is "5 of 10"; if the
            // formatter returns null for either number the title is empty.
            double show = Slices.Where(i => i.Value).Sum(i => i.Key.Value);
            double total = Slices.Sum(i => i.Key.Value);
            string ss = show.ToString();
            string st = total.ToString();
            if (_StringFormat != null)
            {
                ss = _StringFormat(show);
                st = _StringFormat(total);
            }

            string title = (ss == null || st == null) ? "" : (ss + " of " + st);
            if (TitleUpdated != null)
            {
                TitleUpdated(title);
            }
        }

        /// <summary>
        /// Builds start and final lists of equal length and order, as UpdateForTween interpolates
        /// them index by index; hidden slices other than the target are left out of both.
        /// </summary>
        public void ShowHideSlice(bool show, PieSlice slice)
        {
            DoAfterTween(delegate
            {
                List<PieSlice> startSlices = new List<PieSlice>();
                List<PieSlice> finalSlices = new List<PieSlice>();

                Dictionary<PieSlice, Name> ids = new Dictionary<PieSlice, Name>();
                foreach (PieSlice ps in Slices.Keys)
                {
                    Name id = _SliceIds.Value(ps);
                    ids.Add(ps, id);
                    if (ps.Equals(slice))
                    {
                        // A zero-valued white copy sharing the target's id; GetSliceSpecs gives it
                        // a zero-width range at the target's place, so the target grows from or
                        // shrinks into that spot while fading.
                        PieSlice shrunk = new PieSlice(ps.Label, 0, Colors.White);
                        ids.Add(shrunk, id);

                        if (show)
                        {
                            finalSlices.Add(slice);
                            startSlices.Add(shrunk);
                        }
                        else
                        {
                            startSlices.Add(slice);
                            finalSlices.Add(shrunk);
                        }
                    }
                    else if (Slices[ps])
                    {
                        startSlices.Add(ps);
                        finalSlices.Add(ps);
                    }
                }

                _StartSpecs = GetSliceSpecs(startSlices, (PieSlice ps) => ids[ps]);
                _FinalSpecs = GetSliceSpecs(finalSlices, (PieSlice ps) => ids[ps]);

                // Areas are shares of all slices, visible or not: with values 2, 3 and 5 all
                // shown, hiding the 5 moves the area from 10/10 = 1 to 5/10 = 0.5.
                double total = Slices.Sum(i => i.Key.Value);
                _StartArea = startSlices.Sum(i => i.Value) / total;
                _FinalArea = finalSlices.Sum(i => i.Value) / total;

                // Each tween step calls UpdateForTween with a fraction from 0 to 1; the completion
                // callback records the new flag, clears the slice's shapes and redraws from
                // Slices.
                Tween t = new Tween(0, 1, UpdateForTween, TweenType.LogisticSecondHalf, "VarChanged", delegate
                {
                    DoAtSync(delegate
                    {
                        // The flag changes only now, so frames during the tween come solely from
                        // the spec arrays.
                        Slices[slice] = show;
                        Name id = _SliceIds.Value(slice);
                        _Drawing.Clear(id);
                        UpdateDrawing();
                    });
                }, TimeSpan.FromSeconds(0.4));
                // Lets the next queued request start once this tween ends.
                t.OnComplete += OnTweenComplete;

                _Tween.Enqueue(t);
            });
        }

        private SliceSpec[] _StartSpecs;
        private SliceSpec[] _FinalSpecs;
        private double _StartArea;
        private double _FinalArea;

        /// <summary>
        /// Interpolates each start/final pair and the area linearly; since UpdateDrawing takes a
        /// square root, the drawn area, not the radius, changes at a steady rate.
        /// </summary>
        private void UpdateForTween(double fraction)
        {
            DoAtSync(delegate
            {
                SliceSpec[] arr = new SliceSpec[_StartSpecs.Length];
                for (int i = 0; i < _StartSpecs.Length; i++)
                {
                    SliceSpec iv = SliceSpec.Interpolate(_StartSpecs[i], _FinalSpecs[i], fraction);
                    arr[i] = iv;
                }

                double area = _StartArea + (_FinalArea - _StartArea) * fraction;

                UpdateDrawing(arr, area);
            });
        }

        private void Actions_Click(MouseEventActivatedArgs obj)
        {
            DoAtSync(delegate
            {
                // Ids that belong to no slice are ignored.
                if (!_SliceIds.ContainsValue(obj.Id))
                {
                    return;
                }

                PieSlice slice = _SliceIds.Key(obj.Id);

                OnClickedOnSlice(slice);
                UpdateDrawing();
            });
        }

        private void Actions_MouseMoveOccurred(MouseEventActivatedArgs obj)
        {
            DoAtSync(delegate
            {
                if (!_ActiveSlice.Equals(PieSlice.None))
                {
                    _ActiveSlice = PieSlice.None;
                    UpdateDrawing();
                }
            });
        }

        private void Actions_MouseMoveReceived(MouseEventActivatedArgs obj)
        {
            DoAtSync(delegate
            {
                if (!_SliceIds.ContainsValue(obj.Id))
                {
                    return;
                }

                PieSlice slice = _SliceIds.Key(obj.Id);
                // Only a change of hovered slice raises the event and redraws.
                if (!_ActiveSlice.Equals(slice))
                {
                    _ActiveSlice = slice;
                    OnHoveredOnSlice(slice);
                    UpdateDrawing();
                }
            });
        }

        private SliceSpec[] GetSliceSpecs()
        {
            // Visible slices in Slices order, named by their permanent ids.
            List<PieSlice> slices = Slices.Where(i => i.Value).Select(i => i.Key).ToList();
            return GetSliceSpecs(slices, (PieSlice ps) => _SliceIds.Value(ps));
        }

        /// <summary>
        /// Angles accumulate from 0 and each slice spans share times 2π, so the listed slices close
        /// the circle; values 1 and 3 give [0, π/2] with 125 points and [π/2, 2π] with 375. A list
        /// summing to zero gives every slice share 0.
        /// </summary>
        private SliceSpec[] GetSliceSpecs(List<PieSlice> slices, Func<PieSlice, Name> getId)
        {
            double total = slices.Sum(i => i.Value);

            double angle = 0;
            SliceSpec[] range = new SliceSpec[slices.Count];
            for (int i = 0; i < slices.Count; i++)
            {
                PieSlice slice = slices[i];
                Color color = slices[i].Color;
                if (slices[i].Equals(_ActiveSlice))
                {
                    color = color.Brighten();
                }
                double share = total > 0 ? slice.Value / total : 0;
                int num = (int)Math.Max(1, NumPoints * share);
                double angle2 = angle + share * Math.PI * 2;
                range[i] = new SliceSpec(new Interval(angle, angle2), num, color, getId(slice));

                angle = angle2;
            }

            return range;
        }
        
        /// <summary>
        /// One drawable slice: angular range, point count, colour and drawing name.
        /// </summary>
        class SliceSpec
        {
            public Interval Range;
            public int Num;
            public Color Color;
            public Name Id;

            public SliceSpec(Interval range, int num, Color color, Name id)
            {
                Range = range;
                Num = num;
                Color = color;
                Id = id;
            }

            /// <summary>
            /// Range ends and ARGB channels blend linearly; the larger point count is kept, and the
            /// id comes from a, which ShowHideSlice pairs give the same id as b.
            /// </summary>
            public static SliceSpec Interpolate(SliceSpec a, SliceSpec b, double frac)
            {
                Interval range = new Interval(
                    a.Range.Min + frac * (b.Range.Min - a.Range.Min),
                    a.Range.Max + frac * (b.Range.Max - a.Range.Max));
                Color color = new Color(
                    InterpColor(a.Color.A, b.Color.A, frac),
                    InterpColor(a.Color.R, b.Color.R, frac),
                    InterpColor(a.Color.G, b.Color.G, frac),
                    InterpColor(a.Color.B, b.Color.B, frac));

                return new SliceSpec(range, Math.Max(a.Num, b.Num), color, a.Id);
            }

            private static int InterpColor(int a, int b, double frac)
            {
                // The blend is clamped to 0..255 and truncated to an int.
                return (int)(a + frac * (b - a)).Clamp(0, 255);
            }

            public override string ToString()
            {
                return Range + "|" + Num + "|" + Color + "|" + Id;
            }
        }

        private Func<double, string> _StringFormat;

        /// <summary>
        /// The title is re-sent straight away with the new formatter.
        /// </summary>
        public void SetStringFormat(Func<double, string> format)
        {
            DoAtSync(delegate
            {
                _StringFormat = format;
                OnTitleUpdated();
            });
        }

        private void UpdateDrawing()
        {
            if (_Tween != null && _Tween.IsActive)
            {
                return; //we're synced from tween already
            }

            DoAtSync(delegate
            {
                OnTitleUpdated();
            });

            // Area fraction is visible value over total value, so all slices shown gives radius 1.
            UpdateDrawing(GetSliceSpecs(), Slices.Where(i => i.Value).Sum(i => i.Key.Value) / Slices.Sum(i => i.Key.Value));
        }

        /// <summary>
        /// The radius is the square root of the area fraction, so half the value shown gives a
        /// radius of about 0.707; names of slices not in the list are cleared first so their shapes
        /// disappear.
        /// </summary>
        private void UpdateDrawing(SliceSpec[] slices, double fracArea)
        {
            double rad = Math.Sqrt(fracArea);
            foreach (Name n in _SliceIds.Values().Except(slices.Select(i => i.Id)))
            {
                _Drawing.Clear(n);
            }

            for (int i = 0; i < slices.Length; i++)
            {
                Interval range = slices[i].Range;
                IColor color = slices[i].Color.ToObsColor();
                Name id = slices[i].Id;

                int num = slices[i].Num;
                // Triangles fan out from the centre between neighbouring arc points; the outline
                // runs centre, arc, centre.
                List<Vector2d> tverts = new List<Vector2d>();
                List<Vector2d> lverts = new List<Vector2d>();
                List<IColor> tcolors = new List<IColor>();
                List<IColor> lcolors = new List<IColor>();
                Action<Vector2d, Vector2d, IColor> addTri = (Vector2d v0, Vector2d v1, IColor c) =>
                {
                    tverts.Add(_Center);
                    tverts.Add(v0);
                    tverts.Add(v1);

                    tcolors.Add(c);
                };
                Action<Vector2d> addLine = (Vector2d v0) =>
                {
                    lverts.Add(v0);
                    lcolors.Add(Colors.Black.ToObsColor());
                };

                double[] thetas = ObsMath.Linspace(range.Min, range.Max, num).ToArray();
                Vector2d[] xy = thetas.Select(t => GetXY(t, rad)).ToArray();

                addLine(_Center);
                addLine(xy[0]);
                for (int j = 0; j < xy.Length - 1; j++)
                {
                    addTri(xy[j], xy[j + 1], color);
                    addLine(xy[j + 1]);
                }
                addLine(_Center);

                // Clears the slice's old shapes without committing, so the clear and the new
                // shapes are committed together below.
                _Drawing.Clear(id, false);

                _Drawing.SetActiveLayer(1);
                _Drawing.AddTris(tverts.ToArray(), tcolors.ToArray(), id, false);

                _Drawing.SetActiveLayer(2);
                _Drawing.AddLinesConnected(lverts.ToArray(), lcolors.ToArray(), name: id, commit: false);

                // When the pie is shrunk, a gray arc at full radius is drawn over each slice's
                // range.
                if (rad < 1)
                {
                    Vector2d[] extraCircle = thetas.Select(t => GetXY(t, 1)).ToArray();
                    _Drawing.AddLinesConnected(extraCircle, Colors.Gray, name: id, commit: false);
                }
                _Drawing.Commit();
            }
        }

        private double ShowingTotal()
        {
            // Same visible total as the one computed in OnTitleUpdated.
            return Slices.Where(i => i.Value).Sum(i => i.Key.Value);
        }

        private Vector2d _Center
        {
            get
            {
                return new Vector2d(_Scale, _Scale);
            }
        }

        private Vector2d GetXY(double theta, double rad = 1)
        {
            // Angle 0 at full radius gives (0.5, 0) and π/2 gives (1, 0.5); rad scales the offset
            // from the centre (0.5, 0.5).
            return _Scale * (new Vector2d(1, 1) + rad * new Vector2d(Math.Sin(theta), -Math.Cos(theta)));
        }
    }
}
