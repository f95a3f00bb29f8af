/*
 * Renders a top-down minimap of the current scene into one 2048×2048 render texture. Awake stores
 * the singleton and prepares the icon and mesh containers, the texture and an orthographic camera
 * that looks straight down; RenderMiniMap then places that camera from a zoom and a normalized
 * pan, switches on the mesh container and the registered icons, renders once and switches them off
 * again. The map geometry is rebuilt only when the current scene id differs from the one last
 * rendered. Shapes are grouped by layer, additive ones are merged and subtractive ones cut away
 * with Clipper in scaled integer coordinates, the resulting polygon tree is triangulated with
 * Triangle.NET, and each layer becomes a Unity mesh with per-vertex outline normals.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

#region ClipperLib using statements
using ClipperLib;
#endregion

namespace fs
{
    /// <summary>
    /// With ExecuteInEditMode, Awake and therefore Prepare also run in the editor; the containers
    /// look up existing "icons" and "mesh" children before creating new ones.
    /// </summary>
    [ExecuteInEditMode, AddComponentMenu("Bluefield Games/Managers/Mini Map Manager")]
    public class MiniMapManager : Manager
    {
        #region Constants
        /// <summary>
        /// A minimap has been created.
        /// </summary>
        public const int ON_MINIMAP_CHANGED = 101;
        #endregion
        #region public members
        /// <summary>
        /// Must be assigned before Awake, because Prepare uses it without a null check.
        /// </summary>
        public Camera m_mapCamera;
        /// <summary>
        /// One material is shared by every layer mesh, and SetMeshMaterialProperties writes the
        /// outline width and colours onto it each time a layer is built, so all renderers using it
        /// change together.
        /// </summary>
        public Material m_meshMaterial;

        public Color m_meshColor = Color.gray;
        public Color m_meshOutlineColor = Color.white;
        /// <summary>
        /// Copied to the camera only in Prepare, so a later change has no effect until the next
        /// Awake.
        /// </summary>
        public Color m_backgroundColor = new Color32(14, 15, 15, 255);

        /// <summary>
        /// Optional; every use is skipped when it is null.
        /// </summary>
        public Transform m_backgroundTexture;
        #endregion
        #region private members
        /// <summary>
        /// Written in Awake, so when several instances awake, the last one becomes the instance.
        /// </summary>
        private static MiniMapManager s_instance = null;
        
        private GameObject m_pMeshContainer;
        private GameObject m_pIconContainer;
        /// <summary>
        /// Sized in Generate to the highest shape layer plus one; entries for layers that have no
        /// additive shapes stay null.
        /// </summary>
        private GameObject[] m_pMeshLayers;

        private RenderTexture m_pRenderTexture;
        /// <summary>
        /// Used as the Y part of every vertex normal, after the XZ direction; the result is not
        /// renormalized.
        /// </summary>
        private float m_pYNormalOffset = 0.1f;

        /// <summary>
        /// Sent to the material as _OutlineWidth.
        /// </summary>
        private float m_pMeshOutlineWidth = 1.0f;

        /// <summary>
        /// World XZ coordinates are multiplied by this before Clipper and divided by it after
        /// triangulation, so a vertex at x = 12.34 becomes 1234 and returns as 12.34, which gives
        /// about 0.01 units of precision.
        /// </summary>
        private float m_pTriangulationScale = 100.0f;
        /// <summary>
        /// Compared with the current scene id in RenderMiniMap; the geometry is rebuilt only when
        /// the two differ.
        /// </summary>
        private string m_pLastSceneId = string.Empty;

        /// <summary>
        /// RegisterObjectIcon keeps this free of nulls and duplicates.
        /// </summary>
        private List<MMObjectIcon> m_pRegisteredObjectIcons = new List<MMObjectIcon>();
        #endregion
        /// <summary>
        /// Awake this instance (internal).
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            s_instance = this;
            // Prepare runs after the instance is stored and needs m_mapCamera to be set.
            Prepare();
        }
        /// <summary>
        /// Start this instance (internal).
        /// </summary>
        protected override void Start()
        {
            base.Start();
        }

        public MiniMapResultData RenderMiniMap(MiniMapRenderData data)
        {
            MiniMapResultData result = new MiniMapResultData();

            // Without a scene manager or scene data, the newly built result is returned unchanged
            // and nothing is rendered.
            if (SceneManager.instance == null)
            {
                return result;
            }
            SceneData sceneData = SceneData.instance;

            if (sceneData == null)
            {
                return result;
            }


            // An orthographic size is half the visible height, so at zoom 1 the view covers the
            // whole scene side.
            float sceneRadius = (sceneData.size/2.0f);
            // posX and posY are the normalized pan on the world X and Z axes; see GetAxisPosition
            // for the mapping.
            float renderRadius = GetAxisPosition(sceneData.size, data.zoom, data.posX);
            float renderRadius_z = GetAxisPosition(sceneData.size, data.zoom, data.posY);

            m_mapCamera.gameObject.SetActive(true);
            // The camera sits at a fixed height of 150 and is turned to look straight down.
            m_mapCamera.transform.position = new Vector3(renderRadius, 150.0f, renderRadius_z);
            m_mapCamera.transform.rotation = Quaternion.Euler(90.0f, 0, 0);
            // Example: size 200 at zoom 2 gives 50, a view 100 units wide.
            m_mapCamera.orthographicSize = sceneRadius / data.zoom;
            // Each render goes into the same texture.
            m_mapCamera.targetTexture = m_pRenderTexture;

            // Enable map container only
            m_pMeshContainer.SetActive(true);
            // Move the background texture under the camera and scale it
            if (m_backgroundTexture != null)
            {
                // Set at y = -1, below the map meshes at y = 0, and centred under the camera.
                m_backgroundTexture.position = new Vector3(renderRadius, -1f, renderRadius_z);
                float scale = sceneData.size / data.zoom;
                // Scaled to the visible width, size / zoom, so the background fills the view at
                // any zoom.
                m_backgroundTexture.localScale = new Vector3(scale, scale, 1f);
            }
            // Enable object icons
            for (int i = 0; i < m_pRegisteredObjectIcons.Count; ++i)
            {
                m_pRegisteredObjectIcons[i].Enable();
            }

            // WorldData.instance and its current scene are used here without a null check.
            if (m_pLastSceneId != WorldData.instance.currentScene.id)
            {
                m_pLastSceneId = WorldData.instance.currentScene.id;
                // Generate shapes
                List<ObjectShape> shapes = SceneManager.instance.GetShapes();

                // Generate
                Generate(shapes);
            }

            // Render
            m_mapCamera.RenderDontRestore();

            // Disable all again
            m_pMeshContainer.SetActive(false);
            // The camera stays inactive between calls, so it draws only through the explicit
            // render above.
            m_mapCamera.gameObject.SetActive(false);

            // Disable icons
            for (int i = 0; i < m_pRegisteredObjectIcons.Count; ++i)
            {
                m_pRegisteredObjectIcons[i].Disable();
            }

            // Every call returns the same RenderTexture, so the next render overwrites what an
            // earlier caller received.
            result.texture = m_pRenderTexture;
            result.success = true;
            return result;
        }

        /// <summary>
        /// Keeps the view inside the map: the visible width is mapSize / zoom, and the centre moves
        /// from half that width (value 0) to mapSize minus half that width (value 1). Example: size
        /// 200, zoom 2 gives width 100 and offset 100, so value 0 gives 50 and value 1 gives 150.
        /// </summary>
        private float GetAxisPosition(float mapSize, float zoom, float normalizedValue)
        {
            float zoomedSize = mapSize / zoom;
            float zoomedOffset = (mapSize - zoomedSize);
            float zoomedPosX = (zoomedSize / 2.0f) + (zoomedOffset * normalizedValue);
            return zoomedPosX;
        }

        private void Prepare()
        {
            // Children of this transform then sit at world coordinates, which the generated meshes
            // rely on.
            transform.position = Vector3.zero;

            PrepareIconContainer();
            PrepareMeshContainer();

            // A square colour texture with a 24-bit depth buffer; mipmaps are turned off.
            m_pRenderTexture = new RenderTexture(2048, 2048, 24, RenderTextureFormat.ARGB32);
            m_pRenderTexture.useMipMap = false;

            // Deactivated so the camera does not render every frame; RenderMiniMap turns it on
            // only for its own render.
            m_mapCamera.gameObject.SetActive(false);
            m_mapCamera.transform.position = new Vector3(0, 150, 0);
            m_mapCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            // A placeholder; RenderMiniMap sets the real size before each render.
            m_mapCamera.orthographicSize = 1.0f;
            m_mapCamera.orthographic = true;
            m_mapCamera.rect = new Rect(0, 0, 1.0f, 1.0f);
            m_mapCamera.backgroundColor = m_backgroundColor;
            m_mapCamera.targetTexture = m_pRenderTexture;

            if (m_backgroundTexture != null)
            {
                m_backgroundTexture.position = new Vector3(0, -1, 0);
                // Turned 90° about X so the background lies flat and faces the downward camera.
                m_backgroundTexture.rotation = Quaternion.Euler(90f, 0, 0);
            }
        }

        private void Generate(List<ObjectShape> shapes)
        {
            NGUITools.SetChildLayer(m_pMeshContainer.transform, Consts.L_DEFAULT_INVISIBLE); // Default_invisible

            Tools.DestroyAllChilds(m_pMeshContainer);

            // Finds the highest layer value. Example: layers {0, 2} give three slots, and layer 1
            // is built with no shapes, so it returns early.
            int num_layers = 0;
            for (int i = 0; i < shapes.Count; i++)
            {
                if (shapes[i].layer > num_layers)
                {
                    num_layers = shapes[i].layer;
                }
            }
            m_pMeshLayers = new GameObject[num_layers + 1];
            for (int i = 0; i < m_pMeshLayers.Length; i++)
            {
                GenerateMeshLayer(shapes, i);
            }
        }

        /// <summary>
        /// Finds or creates the "icons" child and always leaves it inactive.
        /// </summary>
        private void PrepareIconContainer()
        {
            if (m_pIconContainer == null)
            {
                Transform existing = transform.FindChild("icons");
                if (existing != null)
                {
                    m_pIconContainer = existing.gameObject;
                }
                else
                {
                    m_pIconContainer = new GameObject("icons");
                    m_pIconContainer.transform.parent = transform;
                }
            }
            m_pIconContainer.SetActive(false);
        }

        /// <summary>
        /// Finds or creates the "mesh" child and always leaves it inactive; RenderMiniMap turns it
        /// on only while rendering.
        /// </summary>
        private void PrepareMeshContainer()
        {
            if (m_pMeshContainer == null)
            {
                Transform existing = transform.FindChild("mesh");
                if (existing != null)
                {
                    m_pMeshContainer = existing.gameObject;
                }
                else
                {
                    m_pMeshContainer = new GameObject("mesh");
                    m_pMeshContainer.layer = Consts.L_MAP; // L_MAP
                    m_pMeshContainer.transform.parent = transform;
                }
            }
            m_pMeshContainer.SetActive(false);
        }

        /// <summary>
        /// Builds one layer: merge its additive shapes, cut out its subtractive ones, compute a
        /// normal for each outline corner, triangulate each top-level region, and put the merged
        /// triangles into a mesh on the child "Mesh_&lt;layer&gt;".
        /// </summary>
        private void GenerateMeshLayer(List<ObjectShape> shapes, int layer)
        {
            List<ObjectShape> _additiveShapes = new List<ObjectShape>();
            List<ObjectShape> _subtractiveShapes = new List<ObjectShape>();
            // Also returns below when the layer has no additive shapes, so subtractive shapes
            // alone produce no mesh.
            if (shapes.Count == 0)
            {
                return;
            }

            // Extracts the AdditiveShapes and SubtractiveShapes from the given shape list and
            // ignoring terrain shapes.
            for (int i = 0; i < shapes.Count; i++)
            {
                // Shapes of other layers, or of modes other than these two, are skipped.
                if (shapes[i].layer != layer) continue;
                if (shapes[i].mode == ShapeDrawMode.Additive) // AdditiveShape
                {
                    _additiveShapes.Add(shapes[i]);
                }
                if (shapes[i].mode == ShapeDrawMode.Subtractive) // SubtractiveShape
                {
                    _subtractiveShapes.Add(shapes[i]);
                }
            }
            if (_additiveShapes.Count == 0) return;

            // Check if there is already a mesh for this layer
            Transform childTransform = m_pMeshContainer.transform.FindChild("Mesh_" + layer);

            GameObject meshObj = null;
            // An existing child with the same name is reused instead of creating a second one.
            if (childTransform == null)
            {
                meshObj = new GameObject("Mesh_" + layer);
            }
            else
            {
                meshObj = childTransform.gameObject;
            }
            meshObj.layer = LayerMask.NameToLayer("Map");
            meshObj.transform.parent = m_pMeshContainer.transform;
            m_pMeshLayers[layer] = meshObj;
            // Mirrors only the Y axis; all vertices lie at y = 0, so positions stay the same.
            meshObj.gameObject.transform.localScale = new Vector3(1, -1, 1);

            Clipper cp = new Clipper();
            List<List<IntPoint>> clipSolutionPaths = new List<List<IntPoint>>();

            //We want a single polygon meta structure here
            PolyTree clipSolutionPolygon = new PolyTree();

            // True when subtractive shapes exist; this decides whether the last union writes to
            // the polygon tree or to flat paths for further clipping.
            bool generateMesh = false;
            if (_subtractiveShapes.Count > 0)
            {
                generateMesh = true;
            }

            // AdditiveShapes
            if (_additiveShapes.Count > 0)
            {
                // The first additive shape is the subject. When it is the only one, its union goes
                // straight into the polygon tree, and the subject stays loaded for any difference
                // below.
                cp.AddPath(ShapeToCPolygon(_additiveShapes[0]), PolyType.ptSubject, true);
                if (_additiveShapes.Count == 1)
                {
                    cp.Execute(ClipType.ctUnion, clipSolutionPolygon);
                }
            }
            for (int i = 1; i < _additiveShapes.Count; i++)
            {
                // Example with three additive shapes and no subtractive ones: i = 1 merges into
                // flat paths, which are reloaded as the subject; i = 2 is last, so the final union
                // fills the polygon tree.
                if (i == _additiveShapes.Count - 1 && generateMesh == false)
                {
                    cp.AddPath(ShapeToCPolygon(_additiveShapes[i]), PolyType.ptClip, true);
                    cp.Execute(ClipType.ctUnion, clipSolutionPolygon);
                }
                else
                {
                    cp.AddPath(ShapeToCPolygon(_additiveShapes[i]), PolyType.ptClip, true);
                    // Intermediate results are flat paths reloaded as the subject, so each step
                    // merges the running outline with one more shape.
                    cp.Execute(ClipType.ctUnion, clipSolutionPaths);
                    cp.Clear();
                    cp.AddPaths(clipSolutionPaths, PolyType.ptSubject, true);
                }
            }

            // SubtractiveShapes
            if (generateMesh == true)
            {
                for (int i = 0; i < _subtractiveShapes.Count; i++)
                {
                    // Only the last difference goes into the PolyTree, which keeps the outer/hole
                    // nesting that the normal and triangulation steps need.
                    if (i == _subtractiveShapes.Count - 1)
                    {
                        cp.AddPath(ShapeToCPolygon(_subtractiveShapes[i]), PolyType.ptClip, true);
                        cp.Execute(ClipType.ctDifference, clipSolutionPolygon);
                    }
                    else
                    {
                        cp.AddPath(ShapeToCPolygon(_subtractiveShapes[i]), PolyType.ptClip, true);
                        cp.Execute(ClipType.ctDifference, clipSolutionPaths);
                        cp.Clear();
                        cp.AddPaths(clipSolutionPaths, PolyType.ptSubject, true);
                    }
                }
            }
            cp.Clear();

            // Filled from the tree: each non-hole node becomes one entry, holding copies of its
            // direct hole children.
            List<DPolygon> polygons = new List<DPolygon>();

            for (int i = 0; i < clipSolutionPolygon.ChildCount; i++)
            {
                PolyTreeToDPolygonList(clipSolutionPolygon.Childs[i], ref polygons);

            }

            foreach (DPolygon _polygon in polygons)
            {
                for (int i = 0; i < _polygon.points.Count; i++)
                {
                    // Indices wrap around, so the first point's previous point is the last one and
                    // the last point's next point is the first.
                    int pr = i - 1, nx = i + 1;
                    if (pr < 0)
                    {
                        pr = _polygon.points.Count - 1;
                    }
                    if (nx >= _polygon.points.Count)
                    {
                        nx = 0;
                    }
                    // Called with the current point and its previous one, so this is the
                    // perpendicular of the edge from point i to point i-1; its side depends on the
                    // contour's winding.
                    Vector2 edgeOutwardNormal = CalculateOutwardNormal(_polygon.points[i], _polygon.points[pr], _polygon.points[nx]);
                    edgeOutwardNormal.Normalize();
                    _polygon.edgeNormals.Add(edgeOutwardNormal);
                }

                for (int h = 0; h < _polygon.holes.Count; h++)
                {
                    foreach (DPolygon _hole in _polygon.holes)
                    {
                        for (int i = 0; i < _hole.points.Count; i++)
                        {
                            int pr = i - 1, nx = i + 1;
                            if (pr < 0)
                            {
                                pr = _hole.points.Count - 1;
                            }
                            if (nx >= _hole.points.Count)
                            {
                                nx = 0;
                            }
                            Vector2 edgeOutwardNormal = CalculateOutwardNormal(_hole.points[i], _hole.points[pr], _hole.points[nx]);
                            edgeOutwardNormal.Normalize();
                            _hole.edgeNormals.Add(edgeOutwardNormal);
                        }
                    }
                }
            }

            // Calculate outward pointing normals for all triangulated polygons
            // Each vertex get's the median normal from its two edge's inward pointing normals
            for (int p = 0; p < polygons.Count; p++)
            {
                DPolygon _polygon = polygons[p];
                for (int i = 0; i < _polygon.points.Count; i++)
                {
                    int pr = i - 1, nx = i + 1;
                    if (pr < 0)
                    {
                        pr = _polygon.points.Count - 1;
                    }
                    if (nx >= _polygon.points.Count)
                    {
                        nx = 0;
                    }
                    // edgeNormals[i] belongs to the edge between i and i-1, and edgeNormals[nx] to
                    // the edge between i+1 and i, so their sum bisects the two edges that meet at
                    // point i. Example: (1,0) + (0,1) normalizes to (0.707, 0.707).
                    Vector2 outwardVertexNormal = (_polygon.edgeNormals[i] + _polygon.edgeNormals[nx]);
                    outwardVertexNormal.Normalize();
                    _polygon.vNormals.Add(outwardVertexNormal);
                }
                foreach (DPolygon _hole in _polygon.holes)
                {
                    for (int i = 0; i < _hole.points.Count; i++)
                    {
                        int pr = i - 1, nx = i + 1;
                        if (pr < 0)
                        {
                            pr = _hole.points.Count - 1;
                        }
                        if (nx >= _hole.points.Count)
                        {
                            nx = 0;
                        }
                        Vector2 outwardNormal = (_hole.edgeNormals[i] + _hole.edgeNormals[nx]);
                        outwardNormal.Normalize();
                        _hole.vNormals.Add(outwardNormal);
                    }
                }
            }

            List<TriangleNet.Mesh> meshes = new List<TriangleNet.Mesh>();

            // Each top-level node of the tree is triangulated separately, together with all its
            // nested contours.
            for (int i = 0; i < clipSolutionPolygon.ChildCount; i++)
            {
                TriangleNet.Geometry.Polygon _tpoly = new TriangleNet.Geometry.Polygon();
                AddPolygonWithHoles2(clipSolutionPolygon.Childs[i], ref _tpoly);
                TriangleNet.Meshing.GenericMesher Mesher = new TriangleNet.Meshing.GenericMesher();
                Mesher.Triangulate(_tpoly);
                meshes.Add((TriangleNet.Mesh)TriangleNet.Geometry.ExtensionMethods.Triangulate(_tpoly));
            }

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector3> normals = new List<Vector3>();
            Mesh mesh = new Mesh();

            for (int j = 0; j < meshes.Count; j++)
            {
                for (int i = 0; i < meshes[j].Triangles.Count(); i++)
                {
                    TriangleNet.Geometry.Vertex _point = meshes[j].vertices[meshes[j].Triangles.ElementAt(i).P0];
                    // Dividing by the scale returns to world units, and the triangulation's X and
                    // Y become world X and Z on the y = 0 plane.
                    Vector3 _2dpoint = new Vector3((float)_point.x / m_pTriangulationScale, 0, (float)_point.y / m_pTriangulationScale);
                    // Corners shared by triangles reuse one index through exact Vector3 equality;
                    // the search runs linearly over all vertices added so far.
                    if (vertices.Contains(_2dpoint))
                    {
                        int _index = vertices.IndexOf(_2dpoint);
                        triangles.Add(_index);
                    }
                    else
                    {
                        vertices.Add(_2dpoint);
                        triangles.Add(vertices.Count - 1);

                        // The normal is found by matching the corner against each polygon's outline
                        // points, then against its holes. A corner found in none keeps a zero XZ part,
                        // giving a normal of (0, m_pYNormalOffset, 0).
                        Vector2 v = FindVertexNormal(polygons, _point);
                        // One normal is added for each new vertex, so the normals stay parallel to
                        // the vertices list.
                        normals.Add(new Vector3(v.x, m_pYNormalOffset, v.y));
                    }

                    // The same lookup is repeated for the triangle's second corner.
                    _point = meshes[j].vertices[meshes[j].Triangles.ElementAt(i).P1];
                    _2dpoint = new Vector3((float)_point.x / m_pTriangulationScale, 0, (float)_point.y / m_pTriangulationScale);
                    if (vertices.Contains(_2dpoint))
                    {
                        int _index = vertices.IndexOf(_2dpoint);
                        triangles.Add(_index);
                    }
                    else
                    {
                        vertices.Add(_2dpoint);
                        triangles.Add(vertices.Count - 1);

                        Vector2 v = FindVertexNormal(polygons, _point);
                        normals.Add(new Vector3(v.x, m_pYNormalOffset, v.y));
                    }

                    // The same lookup is repeated for the triangle's third corner.
                    _point = meshes[j].vertices[meshes[j].Triangles.ElementAt(i).P2];
                    _2dpoint = new Vector3((float)_point.x / m_pTriangulationScale, 0, (float)_point.y / m_pTriangulationScale);
                    if (vertices.Contains(_2dpoint))
                    {
                        int _index = vertices.IndexOf(_2dpoint);
                        triangles.Add(_index);
                    }
                    else
                    {
                        vertices.Add(_2dpoint);
                        triangles.Add(vertices.Count - 1);

                        Vector2 v = FindVertexNormal(polygons, _point);
                        normals.Add(new Vector3(v.x, m_pYNormalOffset, v.y));
                    }
                }
            }

            // Vertices are assigned before triangles, so every triangle index already points to an
            // existing vertex.
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.triangles = triangles.ToArray();

            // Renderer components are reused when present and added otherwise.
            MeshFilter mf = meshObj.GetComponent<MeshFilter>();
            if (mf == null)
            {
                mf = meshObj.AddComponent<MeshFilter>();
            }
            MeshRenderer mr = meshObj.GetComponent<MeshRenderer>();
            if (mr == null)
            {
                mr = meshObj.AddComponent<MeshRenderer>();
                // Shadow settings are applied only when the renderer is newly added.
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            SetMeshMaterialProperties();
            mr.material = m_meshMaterial;
            mf.mesh = mesh;
        }

        /// <summary>
        /// Polygons are searched in order, each outline before its holes, and the first equal point
        /// found supplies the normal.
        /// </summary>
        private Vector2 FindVertexNormal(List<DPolygon> polygons, TriangleNet.Geometry.Vertex point)
        {
            foreach (DPolygon _polygon in polygons)
            {
                int index = _polygon.points.IndexOf(point);
                if (index >= 0) return _polygon.vNormals[index];
                foreach (DPolygon _hole in _polygon.holes)
                {
                    index = _hole.points.IndexOf(point);
                    if (index >= 0) return _hole.vNormals[index];
                }
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Returns ab turned 90° counterclockwise, unnormalized, so callers normalize it. Example:
        /// a = (0,0), b = (1,0) gives (0,1).
        /// </summary>
        private Vector2 CalculateOutwardNormal(TriangleNet.Geometry.Vertex _a, TriangleNet.Geometry.Vertex _b, TriangleNet.Geometry.Vertex _c)
        {
            Vector2 a = new Vector2((float)_a.X, (float)_a.Y);
            Vector2 b = new Vector2((float)_b.X, (float)_b.Y);
            Vector2 c = new Vector2((float)_c.X, (float)_c.Y);

            Vector2 ab = b - a;
            Vector2 ac = c - a;
            Vector2 rab = new Vector2(-ab.y, ab.x);
            float side = Vector2.Dot(rab, ac);
            if (side > 0.0f) return rab;
            return rab;
        }

        /// <summary>
        /// Adds this node's contour to the Triangle.NET polygon, passing its IsHole flag so hole
        /// interiors are not triangulated, then recurses into every child, so islands inside holes
        /// are included too.
        /// </summary>
        void AddPolygonWithHoles2(PolyNode node, ref
        TriangleNet.Geometry.Polygon p)
        {
            List<TriangleNet.Geometry.Vertex> _polygon = new
            List<TriangleNet.Geometry.Vertex>();
            for (int i = 0; i < node.Contour.Count; i++)
            {
                _polygon.Add(new TriangleNet.Geometry.Vertex(node.Contour[i].X, node.Contour[i].Y));
            }
            p.AddContour(_polygon, 0, node.IsHole, false);

            for (int i = 0; i < node.ChildCount; i++)
            {
                AddPolygonWithHoles2(node.Childs[i], ref p);
            }
        }

        /// <summary>
        /// Non-hole nodes become DPolygons that hold copies of their direct hole children; hole
        /// nodes only pass the recursion on, so islands nested inside holes are also collected.
        /// Children are added before their parent.
        /// </summary>
        void PolyTreeToDPolygonList(PolyNode node, ref List<DPolygon> dPolygons)
        {
            if (!node.IsHole)
            {
                DPolygon dp = new DPolygon();
                dp.points = new List<TriangleNet.Geometry.Vertex>();
                for (int i = 0; i < node.Contour.Count; i++)
                {
                    dp.points.Add(new TriangleNet.Geometry.Vertex(node.Contour[i].X, node.Contour[i].Y));
                }

                for (int i = 0; i < node.ChildCount; i++)
                {
                    if (node.Childs[i].IsHole)
                    {
                        DPolygon holeP = new DPolygon();
                        for (int j = 0; j < node.Childs[i].Contour.Count; j++)
                        {
                            holeP.points.Add(new TriangleNet.Geometry.Vertex(node.Childs[i].Contour[j].X, node.Childs[i].Contour[j].Y));
                        }
                        dp.holes.Add(holeP);
                    }
                    PolyTreeToDPolygonList(node.Childs[i], ref dPolygons);
                }
                dPolygons.Add(dp);
            }
            else
            {
                for (int i = 0; i < node.ChildCount; i++)
                {
                    PolyTreeToDPolygonList(node.Childs[i], ref dPolygons);
                }
            }
        }

        /// <summary>
        /// Takes the shape's absolute vertices, maps world X and Z to Clipper X and Y, multiplies
        /// them by the triangulation scale and drops world Y.
        /// </summary>
        private List<IntPoint> ShapeToCPolygon(ObjectShape shape)
        {
            List<IntPoint> cpoly = new List<IntPoint>();

            List<Vector3> absoluteVerts;

            for (int i = 0; i < shape.verts.Count; i++)
            {
                absoluteVerts = shape.GetAbsoluteVerts();
                cpoly.Add(new IntPoint(absoluteVerts[i].x * m_pTriangulationScale, absoluteVerts[i].z * m_pTriangulationScale));
            }
            return cpoly;
        }

        private void SetMeshMaterialProperties()
        {
            // These property names must exist on the material's shader for the values to have any
            // effect.
            m_meshMaterial.SetFloat("_OutlineWidth", m_pMeshOutlineWidth);
            m_meshMaterial.SetColor("_OutlineColor", m_meshOutlineColor);
            m_meshMaterial.SetColor("_MeshColor", m_meshColor);
        }

        /// <summary>
        /// Registers a given MMObjectIcon
        /// </summary>
        /// <returns><c>true</c>, if object icon was registered, <c>false</c> otherwise.</returns>
        /// <param name="icon">Icon.</param>
        public bool RegisterObjectIcon(MMObjectIcon icon)
        {
            // Null and already registered icons are rejected and return false.
            if (icon != null && !m_pRegisteredObjectIcons.Contains(icon))
            {
                m_pRegisteredObjectIcons.Add(icon);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregister the given MMObjectIcon.
        /// </summary>
        /// <returns><c>true</c>, if object icon was successfully unregistered, <c>false</c> otherwise.</returns>
        /// <param name="icon">Icon.</param>
        public bool UnregisterObjectIcon(MMObjectIcon icon)
        {
            if(icon == null)
            {
                return false;
            }
            // Returns false for an icon that was never registered.
            return m_pRegisteredObjectIcons.Remove(icon);
        }

        #region Properties
        /// <summary>
        /// Gets the type of the manager.
        /// </summary>
        /// <value>The type of the manager.</value>
        public override int type
        {
            get
            {
                return Types.MANAGER_MINIMAP;
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static MiniMapManager instance
        {
            get
            {
                // Null until some instance has run Awake.
                return s_instance;
            }
        }
        #endregion

        public MiniMapIconScaleMode iconScaleMode;
        public Shader iconShader;
    }
}
