/*
 * NPC that links itself to the player instance on Start and keeps the player's transform as its
 * follow target. That target is cleared when destroyed links are reported.
 */
using System.Collections.Generic;
using UnityEngine;

namespace fs
{    
    [AddComponentMenu("CyroZo/P1000/P1000")]
    public class P1000 : NPC
    {
        private Transform m_pFollowTarget;
        public float m_sleepVelocity = 0.2f;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            // Requires Player.instance to exist by the time Start runs.
            m_pFollowTarget = Player.instance.transform;

            Tools.CreateLink(this, Player.instance);   
        }

        /// <summary>
        /// Empty override, so the base Update logic does not run for this NPC.
        /// </summary>
        protected override void Update()
 	    {

		}

        public override void OnDestroyLinks(List<ILinkable> links)
        {
            base.OnDestroyLinks(links);

            for (int i = 0; i < links.Count; i++)
            {
                // Reference comparison between each destroyed link and the stored transform.
                if (links[i] == m_pFollowTarget)
                {
                    m_pFollowTarget = null;
                }
            }
        }

        // props

        public override int subType => Types.NPC_P1000;
    }
}
