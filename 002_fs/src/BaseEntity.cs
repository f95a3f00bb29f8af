using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	/// <summary>
	/// Base of every spawned thing in the world. It carries the entity's data (and through it the
	/// info), the pose it was spawned with, the building floor it stands on, and the visibility of
	/// its renderers. Saved and restored through its data.
	/// </summary>
	public abstract class BaseEntity : BaseObject, ISerializable
	{
		/// <summary>
		/// Info id of an entity placed in a scene by hand. Such an entity builds its data from this
		/// id in Start and is restored with the scene, so it is not saved (see embeddedId).
		/// </summary>
		public int m_id = -1;

		/// <summary>
		/// Renderers shown and hidden with the entity. Left empty, Awake takes every Renderer of
		/// this object and its children.
		/// </summary>
		public List<Renderer> m_renderers = new List<Renderer>();

		protected List<Renderer> m_pRenderers;
		protected BaseEntityData m_pBaseEntityData;
		protected BuildingFloor m_pFloor;
		protected bool m_pVisible = true;
		protected bool m_pEnable = true;
		private bool m_pEmbedded;

		private ValueDictionary m_pProperties = new ValueDictionary();

		#region MonoBehaviour
		protected override void Awake()
		{
			base.Awake();

			m_pRenderers = m_renderers.Count > 0 ? new List<Renderer>(m_renderers) : new List<Renderer>(GetComponentsInChildren<Renderer>());
		}

		protected override void Start()
		{
			base.Start();

			if (m_pBaseEntityData == null && m_id >= 0)
			{
				m_pEmbedded = true;
				Spawn(ObjectTools.CreateBaseEntityData(m_id));
			}
		}
		#endregion

		#region Spawn
		/// <summary>
		/// Attaches the data to this entity; uid and spawner uid are read from the data from then on.
		/// </summary>
		public virtual void Spawn(BaseEntityData data)
		{
			m_pBaseEntityData = data;

			if (data != null)
				data.SetBaseEntity(this);
		}

		/// <summary>
		/// Leaves the floor and, unless the "disable_despawn_event" property is set, tells every
		/// linked object that this entity is gone. The GameObject itself is destroyed by the caller
		/// (ObjectTools.DespawnBaseEntity) or by the subclass.
		/// </summary>
		public virtual void Despawn()
		{
			SetFloor(null);

			if (!m_pProperties.GetValue<bool>(Consts.P_DISABLE_DESPAWN_EVENT, false))
			{
				List<ILinkable> self = new List<ILinkable>(1) { this };
				foreach (ILinkable link in links)
					link.OnDespawn(self);
			}
		}

		public static void Despawn(BaseEntity entity)
		{
			if (entity != null)
				entity.Despawn();
		}
		#endregion

		#region Methods
		public void SetProperty(string name, bool v)
		{
			m_pProperties[name] = v;
		}

		/// <summary>
		/// Hands the entity to the floor, which parents it and shows or hides it with the floor. The
		/// old floor lets it go first.
		/// </summary>
		public virtual void SetFloor(BuildingFloor f)
		{
			if (m_pFloor == f)
				return;

			if (m_pFloor != null)
				m_pFloor.UnmanageBaseEntity(this);

			m_pFloor = f;

			if (m_pFloor != null)
				m_pFloor.ManageBaseEntity(this);

			UpdateVisible();
		}

		protected virtual void SetVisible(bool v)
		{
			m_pVisible = v;
			UpdateVisible();
		}

		/// <summary>
		/// Renderers show only while the entity is visible and its floor, if any, is visible too.
		/// </summary>
		public virtual void UpdateVisible()
		{
			bool v = m_pVisible && (m_pFloor == null || m_pFloor.visible);

			for (int i = 0; i < m_pRenderers.Count; ++i)
			{
				if (m_pRenderers[i] != null)
					m_pRenderers[i].enabled = v;
			}
		}

		protected virtual void SetEnable(bool v)
		{
			m_pEnable = v;
		}

		public override void OnDestroyLinks(List<ILinkable> links)
		{
			base.OnDestroyLinks(links);

			if (m_pFloor != null && links.Contains(m_pFloor))
				m_pFloor = null;
		}

		public string GetFullName()
		{
			return Tools.GetFullName(transform);
		}

		public string GetObjectFilter()
		{
			return ObjectTools.GetObjectFilter(this);
		}

		/// <summary>
		/// The data's record plus the pose, floor, scale and path-update parameters that the scene
		/// reads back when it respawns the entity. Invalid without data.
		/// </summary>
		public virtual Value Serialize()
		{
			if (m_pBaseEntityData == null)
				return Value.invalid;

			ValueDictionary res = m_pBaseEntityData.Serialize().ToDictionary();

			res["position"] = position;
			res["rotation"] = rotation.eulerAngles;
			if (m_pFloor != null)
				res["floor_uid"] = m_pFloor.uid;
			res["change_scale"] = spawnChangeScale;
			res["scale"] = spawnScale;

			if (m_pSetupParameters != null)
			{
				res["update_path"] = m_pSetupParameters.GetValue<bool>("update_path", false);

				Value v;
				if (m_pSetupParameters.TryGetValue("update_bounds", out v))
				{
					List<Bounds> bounds = v.ToObject() as List<Bounds>;
					if (bounds != null)
						res["update_bounds"] = Value.ToValueList(bounds);
				}
			}

			return res;
		}

		/// <summary>
		/// The data is restored when it is created (ObjectTools.CreateBaseEntityData); here only the
		/// saved pose is put back. A player's save keeps its placement (a dictionary) under "position".
		/// </summary>
		public virtual bool Deserialize(Value value)
		{
			if (!value.isValid)
				return false;

			if (value.Contains("position") && value["position"].type == Value.TYPE_VECTOR3)
				position = value["position"].ToVector3();
			if (value.Contains("rotation"))
				rotation = Quaternion.Euler(value["rotation"].ToVector3());

			return true;
		}
		#endregion

		#region Properties
		public override int objectType { get { return Types.OBJECT_ENTITY; } }

		public virtual int type { get { return Types.ENTITY_BASE; } }
		public virtual int subType { get { return Types.BASE_MISC; } }

		public BaseEntityData baseEntityData { get { return m_pBaseEntityData; } }

		/// <summary>
		/// A spawned entity goes by its info's (translated) name, as messages and windows show it.
		/// </summary>
		public override string name { get { return m_pBaseEntityData != null ? m_pBaseEntityData.name : base.name; } }
		public BaseEntityInfo baseEntityInfo { get { return m_pBaseEntityData != null ? m_pBaseEntityData.baseEntityInfo : null; } }

		public override string uid
		{
			get { return m_pBaseEntityData != null ? m_pBaseEntityData.uid : base.uid; }
			set { base.uid = value; if (m_pBaseEntityData != null) m_pBaseEntityData.uid = value; }
		}

		public override string spawnerUid
		{
			get { return m_pBaseEntityData != null ? m_pBaseEntityData.spawnerUid : base.spawnerUid; }
			set { base.spawnerUid = value; if (m_pBaseEntityData != null) m_pBaseEntityData.spawnerUid = value; }
		}

		/// <summary>
		/// The info id of an entity placed in the scene by hand, -1 for a spawned one.
		/// </summary>
		public int embeddedId { get { return m_pEmbedded ? m_id : -1; } }

		public BuildingFloor floor { get { return m_pFloor; } }
		public Building building { get { return m_pFloor != null ? m_pFloor.building : null; } }
		public string floorUid { get { return m_pFloor != null ? m_pFloor.uid : string.Empty; } }

		public bool visible { get { return m_pVisible; } set { SetVisible(value); } }
		public bool enable { get { return m_pEnable; } set { SetEnable(value); } }

		public Vector3 spawnPosition { get; set; }
		public Quaternion spawnRotation { get; set; }
		public bool spawnChangeScale { get; set; }
		public Vector3 spawnScale { get; set; }
		#endregion
	}
}
