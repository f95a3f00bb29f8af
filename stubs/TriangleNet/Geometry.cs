// Stands in for Triangle.NET's geometry (TriangleNet.Geometry): points and polygons with contours
// and holes, and the Triangulate extension the game calls.
using System;
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
	/// <summary>Equal when the coordinates are, as in Triangle.NET.</summary>
	public class Vertex : IEquatable<Vertex>
	{
		public double x, y;

		public Vertex(double x, double y) { this.x = x; this.y = y; }

		public double X => x;
		public double Y => y;

		public bool Equals(Vertex other) => other is not null && x == other.x && y == other.y;
		public override bool Equals(object obj) => Equals(obj as Vertex);
		public override int GetHashCode() => HashCode.Combine(x, y);
	}

	public class Polygon
	{
		internal readonly List<(List<Vertex> points, bool hole)> m_contours = new List<(List<Vertex>, bool)>();

		/// <summary>A hole contour leaves its area out of the mesh; marker and convex change nothing here.</summary>
		public void AddContour(IEnumerable<Vertex> points, int marker = 0, bool hole = false, bool convex = false)
		{
			m_contours.Add((new List<Vertex>(points), hole));
		}
	}

	public static class ExtensionMethods
	{
		public static Mesh Triangulate(this Polygon polygon) => new Meshing.GenericMesher().Triangulate(polygon);
	}
}
