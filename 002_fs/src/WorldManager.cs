/*
 * Singleton manager that turns the creation and removal of fixed temporary locations in WorldData
 * into signals 1 and 2, each carrying the element wrapped in a Value.
 */
using UnityEngine;

namespace fs
{
    public sealed class WorldManager : Manager
    {
        /// <summary>
        /// Signal ids passed to EmitSignal; listeners receive the WorldMapElementData as a Value.
        /// </summary>
        public static int               ON_CREATE_TEMPORARY_FIXED = 1;
        public static int               ON_DESTROY_TEMPORARY_FIXED = 2;
        private static WorldManager     s_instance;
        //------------------------------------------------------------------------------------
        protected override void Awake()
        {
            // A second instance destroys only its own component and skips base.Awake, so the first
            // one stays registered.
            if (s_instance != null)
            {
                Destroy(this);
                return;
            }
            s_instance = this;
            base.Awake();
        }
        //------------------------------------------------------------------------------------
        protected override void OnDestroy()
        {
            // Clears the static reference only for the registered instance, so a rejected
            // duplicate being destroyed does not unregister it.
            if (s_instance == this)
                s_instance = null;
            base.OnDestroy();
        }
        //------------------------------------------------------------------------------------
        public void OnCreateTemporaryFixed(WorldMapElementData edata)
        {
            // A null element emits nothing.
            if (edata != null)
                EmitSignal(ON_CREATE_TEMPORARY_FIXED, new Value(edata));
        }
        //------------------------------------------------------------------------------------
        public void OnDestroyTemporaryFixed(WorldMapElementData edata)
        {
            if (edata != null)
                EmitSignal(ON_DESTROY_TEMPORARY_FIXED, new Value(edata));
        }
        //------------------------------------------------------------------------------------
        public override int type { get { return 6; } }
        //------------------------------------------------------------------------------------
        public static WorldManager instance { get { return s_instance; } }
    }
}
