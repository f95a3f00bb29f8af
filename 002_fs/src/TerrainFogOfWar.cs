/*
 * Builds a flat mesh around the terrain's edge that blacks out everything beyond the map. Awake
 * registers this object as the singleton and then reads TerrainManager.size, so TerrainManager
 * must already hold its terrain; otherwise no mesh is made. The mesh joins an opaque frame
 * reaching 50 units past the map with a strip whose vertex alpha drops to zero near the map edge.
 * The map interior has no triangles.
 */
using UnityEngine;
using System;

namespace fs
{
    [AddComponentMenu("CyroZo/Terrain/Terrain Fog Of War")]
    public sealed class TerrainFogOfWar : Controller
    {
		private const float C_BORDER_OUTER_BORDER_SIZE = 50.0f;	
		private const float C_BORDER_INNER_BORDER_SIZE = 0.05f;
		private const float C_Y_OFFSET = 0.0f;
		private const float C_XZ_OFFSET = 0.25f;

		public Material	m_fogMaterial;
		private GameObject m_pPlane;
        private Transform m_pPlaneTransform;
        private Mesh m_pMesh;
        private MeshRenderer m_pMeshRenderer;

        private static TerrainFogOfWar s_instance = null;


		#region Public



		// Life Cycle
        protected override void Awake()
        {
            base.Awake();
			s_instance = this;
            Tools.CreateLink(this, PlayerCamera.instance);

			this.InitializeFog();
		}

		protected override void Start()
		{
			base.Start();
		}




        private void InitializeFog()
        {
            Vector3 mapSize = TerrainManager.size;
            if (mapSize == Vector3.zero)
            {
                // A zero size means there is no TerrainManager or terrain yet, and the component
                // keeps no plane.
                return;
            }

            m_pPlane = new GameObject("FOW", new Type[] { typeof(MeshFilter), typeof(MeshRenderer) } );
			m_pPlane.layer = Consts.L_IGNORE_RAYCAST;
            m_pPlaneTransform = m_pPlane.transform;
            m_pPlaneTransform.parent = m_pTransform;
			// The position is set after parenting, so the plane's origin lands at world (0, -0.05,
			// 0) wherever the parent sits.
			m_pPlaneTransform.position = new Vector3(0, -0.05f, 0);

            m_pMeshRenderer = m_pPlane.GetComponent<MeshRenderer>();
            m_pMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            m_pMeshRenderer.receiveShadows = false;
            m_pMeshRenderer.material = m_fogMaterial;

            // MeshFilter.mesh gives this object its own mesh instance, which is cleared before the
            // new data goes in.
            m_pMesh = m_pPlane.GetComponent<MeshFilter>().mesh;
            m_pMesh.Clear();

            // The twelve vertices form three rectangles: 0-3 inset 0.25 from the map edge, 4-7
            // inset 0.05, and 8-11 reaching 50 beyond it. For a 500 by 500 map these lie at
            // 0.25/499.75, 0.05/499.95 and -50/550.
            const int nVertCount = 12;
            // There are sixteen triangles. The first eight join rectangle 0-3 to the outer
            // rectangle and are all black with alpha 1. The last eight join it to rectangle 4-7,
            // where vertex alpha goes from 1 to 0.
            const int nIndexCount = 48;

            // 创建顶点坐标
            Vector3[] vecVertices = new Vector3[nVertCount] {

				new Vector3(C_XZ_OFFSET, 0, C_XZ_OFFSET),	
				new Vector3(C_XZ_OFFSET, 0, mapSize.z - C_XZ_OFFSET),
				new Vector3(mapSize.x - C_XZ_OFFSET, 0, mapSize.z - C_XZ_OFFSET),
				new Vector3(mapSize.x - C_XZ_OFFSET, 0, C_XZ_OFFSET),

				new Vector3(mapSize.x - C_BORDER_INNER_BORDER_SIZE, 0, C_BORDER_INNER_BORDER_SIZE),			//内矩形（右下，左下，左上，右上）
				new Vector3(C_BORDER_INNER_BORDER_SIZE, 0, C_BORDER_INNER_BORDER_SIZE),
				new Vector3(C_BORDER_INNER_BORDER_SIZE, 0, mapSize.z - C_BORDER_INNER_BORDER_SIZE),
				new Vector3(mapSize.x - C_BORDER_INNER_BORDER_SIZE, 0, mapSize.z - C_BORDER_INNER_BORDER_SIZE),

				new Vector3(-C_BORDER_OUTER_BORDER_SIZE, 0, -C_BORDER_OUTER_BORDER_SIZE),	 	//外矩形（左下，左上，右上，右下）
				new Vector3(-C_BORDER_OUTER_BORDER_SIZE, 0, mapSize.z + C_BORDER_OUTER_BORDER_SIZE),
				new Vector3(mapSize.x + C_BORDER_OUTER_BORDER_SIZE, 0, mapSize.z + C_BORDER_OUTER_BORDER_SIZE),
				new Vector3(mapSize.x + C_BORDER_OUTER_BORDER_SIZE, 0, -C_BORDER_OUTER_BORDER_SIZE)
			};
		
            // 创建顶点颜色
			Color32[] vecColors = new Color32[nVertCount] {

				new Color(0,0,0,1),			// 黑色
				new Color(0,0,0,1),			// 黑色
				new Color(0,0,0,1),			// 黑色
				new Color(0,0,0,1),			// 黑色

				new Color(0,0,0,0),			  // 透明
				new Color(0,0,0,0),			  // 透明
				new Color(0,0,0,0),			  // 透明
				new Color(0,0,0,0),			  // 透明

				new Color(0,0,0,1),			 // 黑色
				new Color(0,0,0,1),			 // 黑色
				new Color(0,0,0,1),			 // 黑色
				new Color(0,0,0,1)			 // 黑色
			};

			// 创建三角形顶点索引
			int[] vecIndices = new int[nIndexCount] {
				0,8,9, 0,9,1,
				1,9,10,1,10,2,
				2,10,11,2,11,3,
				3,11,8,3,8,0,

				// 墙壁
				0,1,6, 0,6,5,
				1,2,7, 1,7,6,
				2,3,4, 2,4,7,
				3,0,5, 3,5,4
			};

			// Vertices are assigned before triangles because Unity checks the indices against the
			// current vertex count. The color array needs one entry per vertex.
			m_pMesh.vertices = vecVertices;
			m_pMesh.triangles = vecIndices;
			m_pMesh.colors32 = vecColors;
            // Every vertex has y = 0, so the recomputed normals all lie along the y axis.
            m_pMesh.RecalculateNormals();
        }

		#endregion

		#region Properties

		/// <summary>
		/// 控制器类型
		/// </summary>
		public override int type
		{
			get
			{
				return Types.CONTROLLER_FOG_OF_WAR;
			}
		}

		/// <summary>
		/// 战争迷雾单例
		/// </summary>
		public static TerrainFogOfWar instance
		{
			get
			{
				return s_instance;
			}
		}

		#endregion
    }
}
