/*
 * Holds a polygon as a list of TriangleNet vertices, with Unity 2D edge and vertex normal lists
 * and nested hole polygons.
 */
using System.Collections.Generic;
using TriangleNet.Geometry;

namespace fs
{
    public class DPolygon
    {
        public List<Vertex> points = new List<Vertex>();
        public List<UnityEngine.Vector2> edgeNormals = new List<UnityEngine.Vector2>();
        public List<UnityEngine.Vector2> vNormals = new List<UnityEngine.Vector2>();
        public List<DPolygon> holes = new List<DPolygon>();
    }
}
