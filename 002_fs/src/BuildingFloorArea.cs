/*
 * Box trigger that tracks what is inside one building floor. Plain objects on the object layer
 * have their renderers handed to or taken from the floor, entities are told they entered or left
 * this area, campfires are linked in, and the player entering switches the floor on. Links created
 * for campfires feed the campfire list, which temperatureBonus reads together with the box volume
 * measured in Awake. Awake must run before any trigger callback, since it resolves the floor from
 * the related object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	[RequireComponent(typeof(BoxCollider))]
	[AddComponentMenu("Northwind Games/Building/Building Floor Area")]
	public sealed class BuildingFloorArea : AreaTrigger
	{
		public float m_windSoundVolumeFactor						= 0.2f;
		public float m_noiseDistanceFactor							= 1.0f;
		public float m_moveNoiseDistanceFactor						= 1.0f;
		public float m_temperatureBonus;
		
		public Gradient							m_ambientColor = new Gradient();
		public AudioReverbPreset				m_audioReverbType	= AudioReverbPreset.Generic;

		/// <summary>
		/// Filled and emptied only through the link callbacks at the end of the class.
		/// </summary>
		private List<Campfire>					m_pCampfires		= new List<Campfire>();
		private BuildingFloor					m_pFloor;
		private float							m_pVolume;

		public override int						type				{ get { return Types.TRIGGER_BUILDING_FLOOR_AREA; } }
		public BuildingFloor					floor				{ get { return m_pFloor; } }
		public int								level				{ get { return m_pFloor.level; } }
		public float							windSoundVolumeFactor	{ get { return m_windSoundVolumeFactor; } }
		public float							noiseDistanceFactor	{ get { return m_noiseDistanceFactor; } }
		public float							moveNoiseDistanceFactor	{ get { return m_moveNoiseDistanceFactor; } }

		public Gradient							ambientColor		{ get { return m_ambientColor; } }
		public AudioReverbPreset				audioReverbType		{ get { return m_audioReverbType; } }
		
		public Building							building			{ get { return m_pFloor.building; } }

		public float							temperatureBonus
		{
			get
			{
				// Half of the first campfire's bonus x is scaled by how many listed campfires are
				// activated, relative to the room size. For example, if the volume constant were
				// 50 and the box 200, two lit fires give 0.25 * 2 = 0.5 of that half, and four or
				// more give all of it.
				float result	= m_temperatureBonus;
				float v			= m_pCampfires.Count > 0 ? m_pCampfires[0].campfireData.temperatureBonus.x / 2.0f : 0.0f;

				int enabledCampfiresCount = 0;

				for (int i = 0; i < m_pCampfires.Count; ++i)
				{
					Campfire c = m_pCampfires[i];

					if (c != null)
						if (c.isActivated)
							++enabledCampfiresCount;
				}

				result += v * Mathf.Clamp01(Consts.C_MIN_TEMPERATURE_BONUS_VOLUME / m_pVolume * enabledCampfiresCount);

				return result;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			m_pFloor	= m_relatedObject as BuildingFloor;

			BoxCollider c	= GetComponent<BoxCollider>();
			// Uses the collider's local size, so the transform's scale does not enter the volume.
			m_pVolume		= c.size.x * c.size.y * c.size.z;
		}
		
		protected override void OnTriggerEnter(Collider other)
		{
			BaseEntity ett = other.GetComponent<BaseEntity>();

			if (ett == null)
			{
				// Objects without an entity component use the emulator's cached renderers when
				// there is one, otherwise every renderer under the object.
				if (other.gameObject.layer == Consts.L_OBJECT)
				{
					List<Renderer> rs = null;
					ObjectEmulator e = other.GetComponent<ObjectEmulator>();

					if (e != null)
					{
						e.floor = floor;
						rs = e.renderers;
					}

					if (rs == null)
						rs = new List<Renderer>(other.gameObject.GetComponentsInChildren<Renderer>());

					m_pFloor.ManageRenderers(rs);
				}

				return;
			}

			Entity entity = ett as Entity;

			if (entity != null && entity.type == Types.ENTITY_BASE)
			{
				switch (entity.subType)
				{
					case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
						UnderConstructionObject i = entity as UnderConstructionObject;

						// Construction pieces not allowed inside buildings are ignored entirely,
						// so they never get this floor.
						if (!i.allowedPlacingInBuilding)
							return;
						break;
					case Types.BASE_CONSTRUCTION_OBJECT:
						ConstructionObject c = entity as ConstructionObject;

						if (!c.allowedPlacingInBuilding)
							return;
						break;
				}
			}
			else
				if (entity != null && entity.type == Types.ENTITY_PROPS && entity.subType == Types.PROPS_CAMPFIRE)
					Tools.CreateLink(this, entity);

			if (entity != null)
				entity.ActivateFloor(this, true);
			else
				ett.SetFloor(m_pFloor);

			if (entity == Player.instance)
				m_pFloor.Activate(true, this.collider);
		}

		protected override void OnTriggerExit(Collider other)
		{
			BaseEntity ett = other.GetComponent<BaseEntity>();

			if (ett == null)
			{
				if (other.gameObject.layer == Consts.L_OBJECT)
				{
					List<Renderer> rs = null;
					ObjectEmulator e = other.GetComponent<ObjectEmulator>();

					if (e != null)
					{
						e.floor = floor;
						rs = e.renderers;
					}

					if (rs == null)
						rs = new List<Renderer>(other.gameObject.GetComponentsInChildren<Renderer>());

					m_pFloor.UnmanageRenderers(rs);
				}

				return;
			}

			Entity entity = ett as Entity;

			if (entity != null && entity.type == Types.ENTITY_BASE)
			{
				switch (entity.subType)
				{
					case Types.BASE_UNDER_CONSTRUCTION_OBJECT:
						UnderConstructionObject i = entity as UnderConstructionObject;

						if (!i.allowedPlacingInBuilding)
							return;
						break;
					case Types.BASE_CONSTRUCTION_OBJECT:
						ConstructionObject c = entity as ConstructionObject;

						if (!c.allowedPlacingInBuilding)
							return;
						break;
				}
			}
			
			if (entity != null)
				entity.ActivateFloor(this, false);
			else
				if (ett.floor == m_pFloor)
					ett.SetFloor(null);

			if (entity == Player.instance)
				m_pFloor.Activate(false, this.collider);
		}

		public override bool Activate(ActivationData data)
		{
			// This area cannot be triggered through the activation path.
			return false;
		}

		public override void OnCreateLink(ILinkable another)
		{
			base.OnCreateLink(another);

			Campfire campfire = another as Campfire;

			if (campfire != null)
				m_pCampfires.Add(campfire);
		}

		public override void OnDestroyLinks(List<ILinkable> links)
		{
			for (int i = 0; i < links.Count; ++i)
			{
				Campfire campfire = links[i] as Campfire;

				if (campfire != null)
					m_pCampfires.Remove(campfire);
			}

			base.OnDestroyLinks(links);
		}
	}
}
