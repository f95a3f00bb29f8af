/*
 * Player variant whose only own behaviour is reporting PLAYER_MARIA as subType.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Player/MariaSakharova")]
    public class MariaSakharova : Player
    {
        protected override void Awake()
        {
            base.Awake();
        }

        // props

        public override int subType => Types.PLAYER_MARIA;
    }
}
