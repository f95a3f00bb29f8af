// Stands in for ClipperLib (Clipper 6, Angus Johnson's polygon clipper) with the members the game
// calls; the clipping itself is handed on to its successor, the Clipper2 package. As in Clipper 6,
// paths added stay in the clipper until Clear, and both fill types are even-odd.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
	/// <summary>
	/// Each Execute builds a new Clipper64 from the stored paths and copies its result, converted
	/// point by point, into the cleared tree or list.
	/// </summary>
	public struct IntPoint
	{
		public long X, Y;
		public IntPoint(long x, long y) { X = x; Y = y; }
		public IntPoint(double x, double y) { X = (long)x; Y = (long)y; }
	}

	public enum ClipType { ctIntersection, ctUnion, ctDifference }

	public enum PolyType { ptSubject, ptClip }

	public class PolyNode
	{
		public List<IntPoint> Contour { get; } = new List<IntPoint>();
		public List<PolyNode> Childs { get; } = new List<PolyNode>();
		public int ChildCount => Childs.Count;
		public bool IsHole { get; private set; }

		internal void Fill(PolyPath64 from)
		{
			for (int i = 0; i < from.Count; i++)
			{
				var src = from[i];
				var node = new PolyNode { IsHole = src.IsHole };
				foreach (var p in src.Polygon)
					node.Contour.Add(new IntPoint(p.X, p.Y));
				node.Fill(src);
				Childs.Add(node);
			}
		}
	}

	public class PolyTree : PolyNode { }

	/// <summary>Closed paths only, as the game adds them.</summary>
	public class Clipper
	{
		readonly Paths64 m_subjects = new Paths64(), m_clips = new Paths64();

		/// <summary>
		/// Unlike Clipper 6, which drops a closed path under three points, this stub stores every
		/// path and treats all as closed.
		/// </summary>
		public bool AddPath(List<IntPoint> pg, PolyType polyType, bool closed)
		{
			var path = new Path64(pg.Count);
			foreach (var p in pg)
				path.Add(new Point64(p.X, p.Y));
			(polyType == PolyType.ptSubject ? m_subjects : m_clips).Add(path);
			return pg.Count > 2;
		}

		public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
		{
			bool any = false;
			foreach (var pg in ppg)
				any |= AddPath(pg, polyType, closed);
			return any;
		}

		public void Clear() { m_subjects.Clear(); m_clips.Clear(); }

		Clipper64 Prepare()
		{
			var c = new Clipper64();
			c.AddSubject(m_subjects);
			c.AddClip(m_clips);
			return c;
		}

		static Clipper2Lib.ClipType Of(ClipType t) => t switch {
			ClipType.ctIntersection => Clipper2Lib.ClipType.Intersection,
			ClipType.ctUnion => Clipper2Lib.ClipType.Union,
			ClipType.ctDifference => Clipper2Lib.ClipType.Difference,
			_ => Clipper2Lib.ClipType.Xor,
		};

		public bool Execute(ClipType clipType, PolyTree polytree)
		{
			var tree = new PolyTree64();
			bool ok = Prepare().Execute(Of(clipType), FillRule.EvenOdd, tree);
			polytree.Childs.Clear();
			polytree.Fill(tree);
			return ok;
		}

		public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
		{
			var paths = new Paths64();
			bool ok = Prepare().Execute(Of(clipType), FillRule.EvenOdd, paths);
			solution.Clear();
			foreach (var path in paths)
			{
				var pg = new List<IntPoint>(path.Count);
				foreach (var p in path)
					pg.Add(new IntPoint(p.X, p.Y));
				solution.Add(pg);
			}
			return ok;
		}
	}
}
