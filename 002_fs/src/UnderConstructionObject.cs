/*
 * An entity that stands in for a partly built construction. Its state lives in
 * UnderConstructionObjectData, which this component reads through properties. It logs build
 * results to the player and refuses to build while the player overlaps it. Activate turns it into
 * a white phantom trigger, and canUse and canHighlight follow the phantom or activated state.
 * Build and BuildIteration share one completion path: flag the current world map element when a
 * building is finished, then call BuildInternal, which spawns the finished object from m_spawner
 * and despawns this one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    [AddComponentMenu("Polar Works/Construction/Under Construction Object")]
    public class UnderConstructionObject : Entity
    {
        public override int type
        {
            get
            {
                return Types.ENTITY_BASE;
            }
        }
        public override int subType
        {
            get
            {
                return Types.BASE_UNDER_CONSTRUCTION_OBJECT;
            }
        }

        /// <summary>
        /// Highlighting is allowed exactly when the object is usable, so BaseObject's Highlight
        /// shows only on usable objects.
        /// </summary>
        public override bool canHighlight
        {
            get
            {
                return canUse;
            }
        }

        public override bool canUse
        {
            get
            {
                return isPhantom || isActivated;
            }
        }

        public override bool isActivated
        {
            get
            {
                return underConstructionObjectData.isActivated;
            }
        }

        // Data

        public UnderConstructionObjectData underConstructionObjectData
        {
            get
            {
                return baseEntityData as UnderConstructionObjectData;
            }
        }

        public UnderConstructionObjectInfo underConstructionObjectInfo
        {
            get
            {
                return underConstructionObjectData.underConstructionObjectInfo;
            }
        }

        public float placeDistance
        {
            get
            {
                return underConstructionObjectData.placeDistance;
            }
        }

        public List<ItemResource> usedConstructionResources
        {
            get
            {
                return underConstructionObjectData.usedConstructionResources;
            }
        }

        public List<ItemResource> constructionResources
        {
            get
            {
                return underConstructionObjectData.constructionResources;
            }
        }

        public List<ItemResource> requiredConstructionResources
        {
            get
            {
                return underConstructionObjectData.requiredConstructionResources;
            }
        }

        public float progress
        {
            get
            {
                return underConstructionObjectData.progress;
            }
        }

        public bool allowedPlacingInBuilding
        {
            get
            {
                return underConstructionObjectData.allowedPlacingInBuilding;
            }
        }

        public ConstructionObjectInfo constructionObject
        {
            get
            {
                return underConstructionObjectData.constructionObject;
            }
        }

        public ObjectSpawner m_spawner;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);
        }

        public override void Despawn()
        {
            base.Despawn();
        }

        public override void Highlight()
        {
            base.Highlight(Consts.HC_UNDER_CONSTRUCTION_OBJECT);
        }

        /// <summary>
        /// If the data refuses the change, the object is left as it was. If the change is accepted,
        /// in either direction, the object becomes a trigger phantom tinted white and gets back the
        /// layer held in m_pCachedLayer.
        /// </summary>
        public override bool Activate(ActivationData data)
        {
            if (!underConstructionObjectData.Activate(data.isActivate))
                return false;

            SetPhantom(true);
            phantomMaterial.SetColor("_TintColor", Consts.PC_WHITE);
            SetTrigger(true);

            gameObject.layer = m_pCachedLayer;

            return true;
        }

        /// <summary>
        /// An overlap test: takes the point of the player's bounds nearest to this object's center
        /// and checks whether it lies inside this object's bounds. With no player or no player
        /// collider it reports false.
        /// </summary>
        private bool isPlayerInside
        {
            get
            {
                if (Player.instance == null || Player.instance.boundsCollider == null)
                    return false;

                Vector3 closestPoint = Player.instance.boundsCollider.ClosestPointOnBounds(center);

                return boundsCollider.bounds.Contains(closestPoint);
            }
        }

        /// <summary>
        /// Finishes construction in one call through the data's Build. Only the player gets log
        /// messages: info on success and an error on failure. Returns true only when construction
        /// completes and BuildInternal runs.
        /// </summary>
        public bool Build(Chr actor)
        {
            BuildIterationResult result = underConstructionObjectData.Build();

            if (actor == Player.instance)
            {
                if (result.success)
                    SceneManager.instance.LogInfo(actor, result.message);
                else
                    SceneManager.instance.LogError(actor, result.message);
            }
    
            if (result.constructed)
            {
                if (constructionObject.constructionType == Types.CONSTRUCTION_BUILDING)
                {
                    WorldMapElementData currentWorldMapElement = WorldData.instance.GetCurrentMapElement(false);
                    // Sets the flag for the current map element; when GetCurrentMapElement returns
                    // null, this step is skipped.
                    if (currentWorldMapElement != null && !currentWorldMapElement.hasPlayerBuildings)
                        currentWorldMapElement.hasPlayerBuildings = true;
                }

                return BuildInternal();
            }

            return false;
        }

        /// <summary>
        /// One building step using the actor's skill and inventory. It is blocked with an on-screen
        /// error while the player overlaps the object.
        /// </summary>
        public bool BuildIteration(Chr actor, int skill, Inventory inv)
        {
            if (isPlayerInside)
            {
                SceneUIManager.ShowMessage(Tr.T("ui.message.cant_build_inside"), LogType.Error);

                return false;
            }

            BuildIterationResult result = underConstructionObjectData.BuildIteration(skill, inv);

            if (actor == Player.instance)
            {
                // A failure logs an error, a step that succeeded without finishing logs a warning,
                // and the finishing step logs info.
                if (!result.success)
                    SceneManager.instance.LogError(actor, result.message);
                else if (result.success && !result.constructed)
                    SceneManager.instance.LogWarning(actor, result.message);
                else
                    SceneManager.instance.LogInfo(actor, result.message);
            }

            if (result.constructed)
            {
                if (constructionObject.constructionType == Types.CONSTRUCTION_BUILDING)
                {
                    WorldMapElementData currentWorldMapElement = WorldData.instance.GetCurrentMapElement(false);
                    if (currentWorldMapElement != null && !currentWorldMapElement.hasPlayerBuildings)
                        currentWorldMapElement.hasPlayerBuildings = true;
                }

                return BuildInternal();
            }

            return false;
        }

        /// <summary>
        /// Hands the used resources to the caller once: a copy is returned and the stored list is
        /// emptied, so a second call returns an empty list.
        /// </summary>
        public List<ItemResource> TakeUsedResources()
        {
            List<ItemResource> resources = new List<ItemResource>(usedConstructionResources);
            usedConstructionResources.Clear();

            return resources;
        }

        /// <summary>
        /// Turns the resources used so far into inventory items and drops them from this object.
        /// The list is cleared first, so the same resources cannot be returned twice. Always
        /// reports true.
        /// </summary>
        public bool CancelBuilding()
        {
            List<ItemResource> constructionResources = new List<ItemResource>(usedConstructionResources);
            usedConstructionResources.Clear();

            List<InventoryItem> inventoryItems = ItemTools.CreateInventoryItems(constructionResources);
            for (int i = 0; i < inventoryItems.Count; i++)
            {
                DropItem(inventoryItems[i]);
            }

            return true;
        }

        /// <summary>
        /// Without a spawner, construction counts as done but this object stays in the scene.
        /// Otherwise the finished object is spawned with this object's position, its rotation as
        /// Euler angles and its spawn scale settings, and only then is this object despawned.
        /// </summary>
        protected virtual bool BuildInternal()
        {
            if (m_spawner == null)
                return true;
            
            ValueDictionary values = new ValueDictionary();
            values["position"] = position;
            values["rotation"] = rotation.eulerAngles;

            values["change_scale"] = spawnChangeScale;
            values["scale"] = spawnScale;

            m_spawner.Spawn(values);

            ObjectTools.DespawnBaseEntity(this);

            return true;
        }
    }
}
