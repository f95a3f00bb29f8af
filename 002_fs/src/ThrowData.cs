/*
 * Describes a planned throw: the trajectory points, the launch velocity, the mass and the
 * colliders to ignore. A null trajectory marks the throw invalid.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public struct ThrowData
    {
        public List<Collider> ignoreColliders;
        public Vector3[] trajectory;
        public Vector3 velocity;
        public float mass;

        public bool isValid
        {
            get
            {
                return trajectory != null;
            }
        }

        public Vector3 startPosition
        {
            get
            {
                return trajectory[0];
            }
        }

        public Vector3 endPosition
        {
            get
            {
                return trajectory[trajectory.Length - 1];
            }
        }

        public Vector3 force
        {
            get
            {
                return isValid ? velocity * mass : Vector3.zero;
            }
        }

        /// <summary>
        /// Divides the momentum by the fixed time step. For example, velocity (0,10,0) and mass 2
        /// give a force of (0,20,0), and with a 0.02 step the result is (0,1000,0).
        /// </summary>
        public Vector3 applyForce
        {
            get
            {
                return force / Time.fixedDeltaTime;
            }
        }
    }
}
