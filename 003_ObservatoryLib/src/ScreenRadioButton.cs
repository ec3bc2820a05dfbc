/*
 * Makes a check box whose mark is a radio-style circle. RadioDrawing draws a circle outline on a
 * stage, adding a filled inner disc when checked. Each Check call clears the stage and rebuilds
 * every shape on the sync, so old lines never pile up under new ones.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ScreenRadioButton : ScreenCheckBox
    {
        public ScreenRadioButton(string text, bool isChecked) 
            : base(text, isChecked, new RadioDrawing(16, 2, isChecked))
        {
        }

        public ScreenRadioButton(ScreenCanvas content, bool isChecked) 
            : base(content, isChecked, new RadioDrawing(16, 2, isChecked))
        {
        }

        #region RadioDrawing
        public class RadioDrawing : ScreenCanvas, IScreenCheck
        {
            public const int NumberOfSegments = 40;

            public double Size { get; private set; }
            public double Thickness { get; private set; }
            public bool IsChecked { get; private set; }

            public ScreenStage ScreenX = new ScreenStage();

            /// <summary>
            /// Displays an empty circle with a filled interior if true.
            /// </summary>
            /// <param name="size">Diameter</param>
            /// <param name="thickness">Circle thickness</param>
            /// <param name="isChecked"></param>
            public RadioDrawing(double size, double thickness, bool isChecked):base(name:"canvas")
            {
                Size = size;
                Thickness = thickness;
                // The minimum size is the diameter rounded up, so the circle fits the stage; 16.5
                // would give 17.
                ScreenX.SetMinHeight((int)Math.Ceiling(Size));
                ScreenX.SetMinWidth((int)Math.Ceiling(Size));
                SetMargin(0);
                Check(isChecked);
                Init(ScreenX, ScreenBorder.White("background white"));
            }

            public void Check(bool isChecked)
            {
                DoAtSync(() => 
                {
                    IsChecked = isChecked;
                    ScreenX.ClearChildren();

                    // The circle is centered in the stage with a radius of half the size. The
                    // filled disc has 40% of that radius, so a size of 16 gives radius 8 and inner
                    // radius 3.2.
                    var center = Size / 2;
                    var innerSize = 0.4 * center;

                    var loc = new Vector2d(center, center);
                    var outerVerts = ObsMath.PointsAlongCircle(loc, center, NumberOfSegments);
                    var innerVerts = ObsMath.PointsAlongCircle(loc, innerSize, NumberOfSegments);

                    // The outline runs through the outer circle's vertices.
                    var innerLines = GetLineLoop(0, Thickness, outerVerts);
                    foreach (var l in innerLines)
                    {
                        ScreenX.PlaceChildLiteral(l, Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
                    }

                    if (IsChecked)
                    {
                        var quads = GetQuads(innerVerts);
                        foreach (var q in quads)
                        {
                            ScreenX.PlaceChildLiteral(q, Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
                        }
                    }
                });
            }

            List<Screen1Quad> GetQuads(List<Vector2d> verts)
            {
                var quads = new List<Screen1Quad>();
                // Fans quads out from verts[0] through consecutive vertex triples, stepping by
                // two. With 40 vertices, i takes 1, 3, …, 37, giving 19 quads.
                for (int i = 1; i < verts.Count - 2; i += 2)
                {
                    quads.Add(new Screen1Quad(verts[0], verts[i], verts[i + 1], verts[i + 2], 
                        Colors.Black, humanName: "quad1"));
                }
                return quads;
            }

            List<ScreenLine> GetLineLoop(int startId, double t, List<Vector2d> verts)
            {
                var lines = new List<ScreenLine>();
                for (int i = 0; i < verts.Count; ++i)
                {
                    var l = new ScreenLine(verts[i], verts[(i + 1) % verts.Count], t, Colors.Black);
                    lines.Add(l);
                }
                return lines;
            }
        }
        #endregion
    }
}
