// Stands in for Triangle.NET's mesh and mesher (TriangleNet.Mesh, TriangleNet.Meshing.GenericMesher).
// Triangle.NET makes a constrained Delaunay triangulation; this one clips ears after bridging each
// hole into the contour around it, which covers the same area with triangles of the same corners.
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Topology
{
	/// <summary>Corners are indexes into Mesh.vertices, counter-clockwise.</summary>
	public class Triangle
	{
		public int P0, P1, P2;
	}
}

namespace TriangleNet
{
	public class Mesh
	{
		public readonly List<Vertex> vertices = new List<Vertex>();
		public ICollection<Triangle> Triangles { get; } = new List<Triangle>();
	}
}

namespace TriangleNet.Meshing
{
	public class GenericMesher
	{
		Mesh m_mesh;
		Dictionary<Vertex, int> m_ids;

		public Mesh Triangulate(Polygon polygon)
		{
			m_mesh = new Mesh();
			m_ids = new Dictionary<Vertex, int>();
			var outers = new List<List<int>>();
			var holes = new List<List<int>>();
			foreach (var (points, hole) in polygon.m_contours)
			{
				var ring = Ring(points);
				if (ring.Count < 3)
					continue;
				// Outer contours run counter-clockwise, holes clockwise.
				if ((Area(ring) > 0) == hole)
					ring.Reverse();
				(hole ? holes : outers).Add(ring);
			}
			// Each hole goes to the outer contour holding most of its corners, the smallest one on a tie
			// (islands sit in holes); clipped corners may stick out of it by a rounding.
			var owned = new List<List<int>>[outers.Count];
			for (int i = 0; i < outers.Count; i++)
				owned[i] = new List<List<int>>();
			foreach (var h in holes)
			{
				int best = -1, bestIn = 0;
				for (int i = 0; i < outers.Count; i++)
				{
					int count = h.FindAll(v => Inside(outers[i], V(v))).Count;
					if (count > bestIn || (count == bestIn && count > 0 && Area(outers[i]) < Area(outers[best])))
					{
						best = i;
						bestIn = count;
					}
				}
				if (best >= 0)
					owned[best].Add(h);
			}
			for (int i = 0; i < outers.Count; i++)
				ClipEars(Bridge(outers[i], owned[i]));
			return m_mesh;
		}

		List<int> Ring(List<Vertex> points)
		{
			var ring = new List<int>();
			foreach (var p in points)
			{
				if (!m_ids.TryGetValue(p, out int id))
				{
					id = m_mesh.vertices.Count;
					m_mesh.vertices.Add(p);
					m_ids[p] = id;
				}
				if (ring.Count == 0 || ring[ring.Count - 1] != id)
					ring.Add(id);
			}
			while (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
				ring.RemoveAt(ring.Count - 1);
			return ring;
		}

		Vertex V(int id) => m_mesh.vertices[id];

		double Area(List<int> ring)
		{
			double a = 0;
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
				a += V(ring[j]).x * V(ring[i]).y - V(ring[i]).x * V(ring[j]).y;
			return a / 2;
		}

		static double Cross(Vertex o, Vertex a, Vertex b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

		/// <summary>Inside or on the boundary.</summary>
		bool Inside(List<int> ring, Vertex p)
		{
			bool inside = false;
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
			{
				Vertex a = V(ring[j]), b = V(ring[i]);
				if (Cross(a, b, p) == 0 && Math.Min(a.x, b.x) <= p.x && p.x <= Math.Max(a.x, b.x) && Math.Min(a.y, b.y) <= p.y && p.y <= Math.Max(a.y, b.y))
					return true;
				if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
			}
			return inside;
		}

		static bool Crosses(Vertex a, Vertex b, Vertex c, Vertex d)
		{
			double d1 = Cross(a, b, c), d2 = Cross(a, b, d), d3 = Cross(c, d, a), d4 = Cross(c, d, b);
			if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
				return true;
			return (d1 == 0 && Between(a, b, c)) || (d2 == 0 && Between(a, b, d)) || (d3 == 0 && Between(c, d, a)) || (d4 == 0 && Between(c, d, b));
		}

		static bool Between(Vertex a, Vertex b, Vertex p) =>
			Math.Min(a.x, b.x) <= p.x && p.x <= Math.Max(a.x, b.x) && Math.Min(a.y, b.y) <= p.y && p.y <= Math.Max(a.y, b.y);

		/// <summary>Joins each hole to the contour by a two-way cut from its rightmost corner to a corner it sees.</summary>
		List<int> Bridge(List<int> outer, List<List<int>> holes)
		{
			var poly = new List<int>(outer);
			holes.Sort((h1, h2) => MaxX(h2).CompareTo(MaxX(h1)));
			for (int k = 0; k < holes.Count; k++)
			{
				var hole = holes[k];
				int m = 0;
				for (int i = 1; i < hole.Count; i++)
					if (V(hole[i]).x > V(hole[m]).x)
						m = i;
				Vertex M = V(hole[m]);
				int at = -1;
				double bestDist = double.MaxValue;
				for (int i = 0; i < poly.Count; i++)
				{
					Vertex P = V(poly[i]);
					double dist = (P.x - M.x) * (P.x - M.x) + (P.y - M.y) * (P.y - M.y);
					if (dist >= bestDist || dist == 0 || !InWedge(poly, i, M) || Blocked(M, P, poly) || Blocked(M, P, hole))
						continue;
					bool free = true;
					for (int r = k + 1; r < holes.Count && free; r++)
						free = !Blocked(M, P, holes[r]);
					if (free) { at = i; bestDist = dist; }
				}
				if (at < 0)
					continue;
				var cut = new List<int> { hole[m] };
				for (int i = 1; i <= hole.Count; i++)
					cut.Add(hole[(m + i) % hole.Count]);
				cut.Add(poly[at]);
				poly.InsertRange(at + 1, cut);
			}
			return poly;
		}

		double MaxX(List<int> ring)
		{
			double x = double.MinValue;
			foreach (int v in ring)
				x = Math.Max(x, V(v).x);
			return x;
		}

		/// <summary>Whether the direction to p leaves corner i into the contour's inside.</summary>
		bool InWedge(List<int> poly, int i, Vertex p)
		{
			Vertex v = V(poly[i]), prev = V(poly[(i + poly.Count - 1) % poly.Count]), next = V(poly[(i + 1) % poly.Count]);
			double start = Math.Atan2(next.y - v.y, next.x - v.x);
			double Turn(Vertex q) { double a = Math.Atan2(q.y - v.y, q.x - v.x) - start; return a < 0 ? a + 2 * Math.PI : a; }
			double t = Turn(p);
			return t > 0 && t < Turn(prev);
		}

		/// <summary>Whether segment a-b touches an edge of the ring other than at a or b.</summary>
		bool Blocked(Vertex a, Vertex b, List<int> ring)
		{
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
			{
				Vertex c = V(ring[j]), d = V(ring[i]);
				if (c.Equals(a) || c.Equals(b) || d.Equals(a) || d.Equals(b))
					continue;
				if (Crosses(a, b, c, d))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Clips clean ears first; when none is left, an ear whose cut crosses a rounding overlap of
		/// the contour, and then any convex corner, so that near-degenerate input is still covered.
		/// </summary>
		void ClipEars(List<int> poly)
		{
			int stage = 0, tried = 0;
			for (int i = 0; poly.Count > 2;)
			{
				int n = poly.Count;
				i %= n;
				int p = poly[(i + n - 1) % n], c = poly[i], q = poly[(i + 1) % n];
				double turn = Cross(V(p), V(c), V(q));
				if (p == q || turn == 0)
				{
					// A flat or folded-back corner covers no area.
					poly.RemoveAt(i);
					tried = 0;
					continue;
				}
				if (turn > 0 && (stage == 2 || IsEar(poly, p, c, q, stage == 0)))
				{
					m_mesh.Triangles.Add(new Triangle { P0 = p, P1 = c, P2 = q });
					poly.RemoveAt(i);
					tried = stage = 0;
					continue;
				}
				i++;
				if (++tried >= n)
				{
					if (stage == 2)
						break;
					stage++;
					tried = 0;
				}
			}
		}

		bool IsEar(List<int> poly, int p, int c, int q, bool strict)
		{
			Vertex a = V(p), b = V(c), d = V(q);
			foreach (int o in poly)
			{
				if (o == p || o == c || o == q)
					continue;
				Vertex v = V(o);
				if (Cross(a, b, v) >= 0 && Cross(b, d, v) >= 0 && Cross(d, a, v) >= 0)
					return false;
			}
			// Where the contour touches itself, the cut p-q must also stay inside.
			return !strict || (!Blocked(a, d, poly) && Inside(poly, new Vertex((a.x + d.x) / 2, (a.y + d.y) / 2)));
		}
	}
}
