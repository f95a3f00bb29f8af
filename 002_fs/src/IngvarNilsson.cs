/*
 * Player variant whose only own behaviour is reporting PLAYER_INGVAR as subType.
 */
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Player/IngvarNilsson")]
    public class IngvarNilsson : Player
    {
        protected override void Awake()
        {
            base.Awake();
        }

        // props

        public override int subType => Types.PLAYER_INGVAR;
    }
}
