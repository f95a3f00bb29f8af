/*
 * Defines movement kinds, Unknown being -1, and a struct holding movement direction.
 */
using UnityEngine;

namespace fs
{
    public enum MovementType
    {
        Unknown = -1,
        Idle = 0,
        Walk = 1,
        Run = 2,
        Crouch = 3,
        Fall = 4
    }

    public struct MovementData
    {
        public Vector3 movementDirection;
    }
}
