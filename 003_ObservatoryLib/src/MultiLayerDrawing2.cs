/*
 * Splits a drawing into Drawing2 layers keyed by an int, each rendered at BaseLayer plus its key,
 * and forwards the IDrawingBuilder calls to the active layer. Changes are queued with DoAtSync and
 * look up the active layer when they run. Clear and Commit reach every layer, and DataMinMax
 * unions the bounds of all layers. Element counts are read directly, without queueing.
 */
using ObservatoryLib.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    using Value = V2<Real, Real>;
    using Item = Point2<Real, Real>;

    public class MultiLayerDrawing2 : PhysicalSyncableBase<Item, Value>, IDrawingBuilder<Item, Value>
	{
		#region Properties
		public int ActiveLayer { get; private set; }
		public int BaseLayer { get; private set; }
		#endregion

		private double _PointSize;
		private double _LineWidth;

		/// <summary>
		/// Maps a layer key to its drawing. Key 0 exists from construction, SetActiveLayer adds
		/// others, and nothing here removes any.
		/// </summary>
		private Dictionary<int, Drawing2> _Layers = new Dictionary<int, Drawing2>();
		public MultiLayerDrawing2(double pointSize = 8, double lineWidth = 2, int baseLayer = 1) : base("plottablebase")
		{
			_PointSize = pointSize;
			_LineWidth = lineWidth;

			BaseLayer = baseLayer;
			ActiveLayer = 0;
			// Layer 0 starts as the active layer and is added to the tree as a child.
			_Layers.Add(ActiveLayer, new Drawing2(pointSize, lineWidth));

			AddChildToTree(_Layers[ActiveLayer]);
		}
		public void SetBaseLayer(int layer)
		{
			DoAtSync(() =>
			{
				// Every existing layer is reassigned. For example, base 3 puts key 0 at layer 3
				// and key 2 at layer 5.
				BaseLayer = layer;
				foreach (var drawing in _Layers)
				{
					drawing.Value.SetLayer(BaseLayer + drawing.Key);
				}
			});
		}
		public void SetActiveLayer(int layer)
		{
			DoAtSync(() =>
			{
				ActiveLayer = layer;
				// A layer is created the first time it is activated, with the stored point size
				// and line width, at BaseLayer plus its key.
				if (!_Layers.ContainsKey(layer))
				{
					var drw = new Drawing2(_PointSize, _LineWidth);
					drw.SetLayer(BaseLayer + layer);
					_Layers.Add(layer, drw);
					AddChildToTree(drw);
				}
			});
		}

		public void Clear(Name name = null, bool commit = true)
		{
			DoAtSync(() =>
			{
				foreach (var drw in _Layers)
				{
					drw.Value.Clear(name, commit);
				}
			});
		}

		// Points
		public void AddPoints(Item[] items, double?[] sizes = null, Name /*nullable*/ name = null, bool commit = true)
		{
			DoAtSync(() =>
			{
				// _Layers[ActiveLayer] is read when the queued action runs, so the ActiveLayer at
				// that moment decides the target.
				_Layers[ActiveLayer].AddPoints(items, sizes, name, commit);
			});
		}
		public void AddPoint(Item item, double? size = null, Name /*nullable*/ name = null, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].AddPoint(item, size, name, commit);
			});
		}
		public void UpdatePointColors(Name name, IColor[] c1, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].UpdatePointColors(name, c1, commit);
			});
		}
		public void UpdatePointPositions(Name name, V2<Real, Real>[] v1, bool commit = true)
		{
			DoAtSync(() =>
			{

				_Layers[ActiveLayer].UpdatePointPositions(name, v1, commit);
			});
		}
		public int NumberOfPointElements(Name name)
		{
			// Not passed through DoAtSync; it reads the active layer at call time.
			return _Layers[ActiveLayer].NumberOfPointElements(name);
		}

		// Lines
		public void AddLines(Item[] p1, Item[] p2, double? width = null, Name /*nullable*/ name = null, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].AddLines(p1, p2, width, name, commit);
			});
		}
		public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].UpdateLineColors(name, c1, c2, commit);
			});
		}
		public void UpdateLinePositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].UpdateLinePositions(name, v1, v2, commit);
			});
		}
		public int NumberOfLineElements(Name name)
		{
			return _Layers[ActiveLayer].NumberOfLineElements(name);
		}

		// Tris
		public void AddTris(Item[] p1, Item[] p2, Item[] p3, Name /*nullable*/ name = null, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].AddTris(p1, p2, p3, name, commit);
			});
		}
		public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].UpdateTriColors(name, c1, c2, c3, commit);
			});
		}
		public void UpdateTriPositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, V2<Real, Real>[] v3, bool commit = true)
		{
			DoAtSync(() =>
			{
				_Layers[ActiveLayer].UpdateTriPositions(name, v1, v2, v3, commit);
			});
		}
		public int NumberOfTriElements(Name name)
		{
			return _Layers[ActiveLayer].NumberOfTriElements(name);
		}

		public void Commit()
		{
			DoAtSync(() =>
			{
				// Commits every layer, not just the active one.
				foreach (var drw in _Layers)
				{
					drw.Value.Commit();
				}
			});
		}
		public override Bounds<Value> DataMinMax()
		{
			// Read under _Baton. Returns null when there are no layers, otherwise the union of
			// each layer's DataMinMax.
			lock (_Baton)
			{
				if (_Layers.Count == 0) { return null; }
				return _Layers.Values.Select(i => i.DataMinMax()).Union();
			}
		}
	}
}
