/*
 * Buffers line and triangle vertices, colours and widths in growable parallel arrays for one
 * frame, then sends them to a Drawing in a single Commit. Reset rewinds the write positions and
 * sets the fill value, and AddLine, AddTri and AddQuad append entries, doubling the arrays when
 * they are full. Commit first blanks every slot past the current position that may hold stale
 * data, then either rebuilds the drawing's named groups or updates them in place. The high
 * watermarks remember the most slots used in any frame so that blanking stops there, and a cache
 * stays bound to the first drawing it commits to.
 */
using System;

namespace ObservatoryLib
{
  public partial class VertexCache<TP, TV> where TP : IPoint<TP, TV> where TV : IVP<TV, TP>
  {
    #region Vars
    /// <summary>
    /// The line arrays are always resized together, so _LV1's length stands for all five.
    /// </summary>
    int LineLength { get { return _LV1.Length; } }
    int TriLength { get { return _TV1.Length; } }

    public TV[] _LV1;
    public TV[] _LV2;
    public IColor[] _LC1;
    public IColor[] _LC2;
    public Double?[] _LW;
    public TV[] _TV1;
    public TV[] _TV2;
    public TV[] _TV3;
    public IColor[] _TC1;
    public IColor[] _TC2;
    public IColor[] _TC3;
    Name _LineName;
    Name _TriName;
    public bool IsSpecial;
    int _LineIndex;
    int _TriIndex;
    TP _LastClearedTo;
    /// <summary>
    /// These hold the largest line and triangle counts seen before any Reset or Clear; every slot
    /// below them may still hold an entry from an earlier frame.
    /// </summary>
    int _LineHighWatermark;
    int _TriHighWatermark;
    /// <summary>
    /// On the first Clear the slots hold only default values, so blanking runs to the full array
    /// length rather than to the watermark.
    /// </summary>
    bool _NeverCleared = true;
    /// <summary>
    /// This starts true so that the first Commit takes the rebuild path.
    /// </summary>
    bool _Upsized = true;
    Drawing<TP, TV> _Drawing;
    #endregion
    /// <summary>
    /// Capacities double on each overflow, for example 16, 32, 64; the arrays are left at default
    /// values until the first Clear fills them.
    /// </summary>
    public VertexCache(Name lineName, Name triName, int initialNumLines = 16, int initialNumTris = 16)
    {
      _LineName = lineName;
      _LV1 = new TV[initialNumLines];
      _LV2 = new TV[initialNumLines];
      _LC1 = new IColor[initialNumLines];
      _LC2 = new IColor[initialNumLines];
      _LW = new double?[initialNumLines];
      _TriName = triName;
      _TV1 = new TV[initialNumTris];
      _TV2 = new TV[initialNumTris];
      _TV3 = new TV[initialNumTris];
      _TC1 = new IColor[initialNumTris];
      _TC2 = new IColor[initialNumTris];
      _TC3 = new IColor[initialNumTris];
    }
    #region Utility

    public void Reset(TP value)
    {
      // Example: a frame adds 10 lines and then calls Reset, so the watermark becomes 10 and the
      // index 0; if the next frame adds 4 lines, Commit's Clear blanks slots 4–9.
      _LineHighWatermark = Math.Max(_LineHighWatermark, _LineIndex);
      _TriHighWatermark = Math.Max(_TriHighWatermark, _TriIndex);
      _LineIndex = 0;
      _TriIndex = 0;
      _LastClearedTo = value;
    }
    private void Clear()
    {
      _LineHighWatermark = Math.Max(_LineHighWatermark, _LineIndex);
      _TriHighWatermark = Math.Max(_TriHighWatermark, _TriIndex);
      var lineStartIndex = _LineIndex;
      var triStartIndex = _TriIndex;
      // The fill loops start at the current index, so the entries added this frame are kept.
      var lineEnd = _NeverCleared ? LineLength : _LineHighWatermark;
      var triEnd = _NeverCleared ? TriLength : _TriHighWatermark;
      for (var i = lineStartIndex; i < lineEnd; i++)
      {
        // Each slot gets its own Copy() of the fill value, not a shared instance.
        var t1 = _LastClearedTo.Copy();
        var t2 = _LastClearedTo.Copy();
        _LV1[i] = t1.Point;
        _LV2[i] = t2.Point;
        _LC1[i] = t1.Color;
        _LC2[i] = t2.Color;
        // Cleared slots get width 2, the same value Upsize gives to padding slots.
        _LW[i] = 2;
      }
      for (var i = triStartIndex; i < triEnd; i++)
      {
        var t1 = _LastClearedTo.Copy();
        var t2 = _LastClearedTo.Copy();
        var t3 = _LastClearedTo.Copy();
        _TV1[i] = t1.Point;
        _TV2[i] = t2.Point;
        _TV3[i] = t3.Point;
        _TC1[i] = t1.Color;
        _TC2[i] = t2.Color;
        _TC3[i] = t3.Color;
      }
      _NeverCleared = false;
    }
    #endregion
    #region Drawing

    public void AddLine(TP p1, TP p2, Double? width = null)
    {
      if (_LineIndex >= LineLength) UpsizeLines();
      _LV1[_LineIndex] = p1.Point;
      _LV2[_LineIndex] = p2.Point;
      _LC1[_LineIndex] = p1.Color;
      _LC2[_LineIndex] = p2.Color;
      // A null width is stored as is and passed on to the drawing unchanged.
      _LW[_LineIndex] = width;
      _LineIndex++;
    }
    public void AddQuad(TP p1, TP p2, TP p3, TP p4)
    {
      AddTri(p1, p2, p3);
      // The second triangle reuses p1 and p3, so the two triangles share the p1–p3 diagonal.
      AddTri(p1, p3.Copy(), p4.Copy());
    }
    public void AddTri(TP p1, TP p2, TP p3)
    {
      if (_TriIndex >= TriLength) UpsizeTris();
      _TV1[_TriIndex] = p1.Point;
      _TV2[_TriIndex] = p2.Point;
      _TV3[_TriIndex] = p3.Point;
      _TC1[_TriIndex] = p1.Color;
      _TC2[_TriIndex] = p2.Color;
      _TC3[_TriIndex] = p3.Color;
      _TriIndex++;
    }
    void UpsizeLines()
    {
      // Doubling keeps the number of reallocations logarithmic in the number of lines added.
      var newSize = 2 * LineLength;
      _LV1 = Upsize(_LV1, _LC1, newSize, out _LC1);
      _LV2 = Upsize(_LV2, _LC2, newSize, out _LC2);
      _LW = Upsize(_LW, newSize);
    }
    void UpsizeTris()
    {
      var newSize = 2 * TriLength;
      _TV1 = Upsize(_TV1, _TC1, newSize, out _TC1);
      _TV2 = Upsize(_TV2, _TC2, newSize, out _TC2);
      _TV3 = Upsize(_TV3, _TC3, newSize, out _TC3);
    }
    Double?[] Upsize(Double?[] widths, int newSize)
    {
      var res = new Double?[newSize];
      for (var i = 0; i < newSize; i++)
      {
        if (i < widths.Length)
          res[i] = widths[i];
        else
          res[i] = 2;
      }
      return res;
    }
    /// <summary>
    /// Existing vertices and colours are copied to the same indices, and the new slots are padded
    /// with copies of the fill value.
    /// </summary>
    TV[] Upsize(TV[] vv, IColor[] ccin, int newSize, out IColor[] cc)
    {
      var res = new TV[newSize];
      cc = new IColor[newSize];
      for (var i = 0; i < newSize; i++)
      {
        if (i < vv.Length)
        {
          res[i] = vv[i];
          cc[i] = ccin[i];
        }
        else
        {
          var p = _LastClearedTo.Copy();
          res[i] = p.Point;
          cc[i] = p.Color;
        }
      }
      // The drawing's groups still have the old size, so this flag makes the next Commit rebuild
      // them instead of updating them in place.
      _Upsized = true;
      return res;
    }
    /// <summary>
    /// One vertex struct per position, each with the colour at the same index.
    /// </summary>
    private TP[] MakePoints(TV[] v, IColor[] c)
    {
      var res = new TP[v.Length];
      for (int i = 0; i < v.Length; i++)
        res[i] = v[i].MakePoint(c[i]);
      return res;
    }
    /// <summary>
    /// The expected order each frame is Reset, then the Add calls, then Commit; colorsToo = false
    /// skips only the in-place colour updates and has no effect on a rebuild.
    /// </summary>
    public void Commit(Drawing<TP, TV> d, bool colorsToo = true)
    {
      if (_Drawing != null && _Drawing != d)
        throw new Exception("Cannot add to a different drawing...");
      // Stale slots are blanked before sending, because every array is sent at its full length,
      // not just the used part.
      Clear();
      // A rebuild happens on the first commit or after any growth; otherwise the group sizes
      // already match the arrays and can be updated in place.
      if (_Drawing == null || _Upsized)
      {
        d.Clear(_LineName, true);
        // When lines and triangles share one group name, it is cleared only once so the lines just
        // added are not removed.
        if (_TriName != _LineName)
          d.Clear(_TriName, true);

        var p1 = MakePoints(_LV1, _LC1);
        var p2 = MakePoints(_LV2, _LC2);
        d.AddLinesWithWidths(p1, p2, _LW, _LineName, true);

        var t1 = MakePoints(_TV1, _TC1);
        var t2 = MakePoints(_TV2, _TC2);
        var t3 = MakePoints(_TV3, _TC3);
        d.AddTris(t1, t2, t3, _TriName, true);
      }
      else
      {
        d.UpdateLinePositions(_LineName, _LV1, _LV2);
        d.UpdateLineWidths(_LineName, _LW);
        d.UpdateTriPositions(_TriName, _TV1, _TV2, _TV3);
        if (colorsToo)
        {
          d.UpdateLineColors(_LineName, _LC1, _LC2);
          d.UpdateTriColors(_TriName, _TC1, _TC2, _TC3);
        }
      }
      // From here on, Commit keeps updating in place until the next Upsize sets the flag again.
      _Upsized = false;
      _Drawing = d;
    }
    #endregion
  }
}
