using UnityEngine;

namespace fs
{
    /// <summary>
    /// Helpers for a projectile launched at a fixed elevation angle under Physics.gravity, with no
    /// drag or collisions.
    /// </summary>
    public static class Trajectory
    {
        /// <summary>
        /// Return trajectory
        /// </summary>
        /// <param name="dir">
        /// Only y-axis rotation
        /// </param>
        /// <param name="sourcePos">
        /// start position
        /// </param>
        /// <param name="destPos">
        /// destination position
        /// </param>
        public static Vector3[] GetTrajectory(Vector3 dir, Vector3 sourcePos, Vector3 destPos, int numOfPoints, float angle)
        {
            // Keeps only the heading of dir around the up axis and tilts it up by angle, so the
            // input's own pitch is ignored.
            dir = Quaternion.Euler(-angle, -Tools.AngleAroundAxis(dir, Vector3.forward, Vector3.up), 0f) * Vector3.forward;

            Vector3 velocity = GetVelocity(dir, sourcePos, destPos, angle);

            // A target too far or too high for this angle gives a negative value under the square
            // root in GetVelocity, so the speed comes out NaN.
            if (float.IsNaN(velocity.magnitude) || velocity == Vector3.zero)
                return null;

            float totalTime = TimeToReachTarget(velocity, angle, sourcePos.y, destPos.y);

            Vector3[] result = new Vector3[numOfPoints];

            for (int i = 0; i < numOfPoints; i++)
            {
                // Samples from t = 0 to totalTime inclusive, so the first point is sourcePos and
                // the last lies at destPos height. With numOfPoints = 1 this divides zero by zero.
                float t = totalTime * ((float)i / (float)(numOfPoints - 1));

                float x = velocity.x * t;
                // Standard ballistic height: vy*t + g*t*t/2, where gravity.y is negative.
                float y = (velocity.y * t) + (0.5f * Physics.gravity.y * (t * t));
                float z = velocity.z * t;

                result[i] = sourcePos + new Vector3(x, y, z);
            }

            return result;
        }

        /// <summary>
        /// Return time in seconds
        /// </summary>
        public static float TimeToReachTarget(Vector3 initialVelocity, float launchAngle, float startingYHeight, float targetYHeight)
        {
            // Positive when starting above the target, which adds time to the fall.
            float heightDifference = startingYHeight - targetYHeight;

            //find the vertical component of the velocity vector
            float verticalVelocity = initialVelocity.magnitude * Mathf.Sin(launchAngle * Mathf.Deg2Rad);

            float verticalVelocityPow = verticalVelocity * verticalVelocity;
            // 2*g*h term of t = (vy + sqrt(vy^2 + 2*g*h)) / g, the later root of the height
            // equation.
            float multiplier = 2f * (Physics.gravity.magnitude * heightDifference);

            //get the appropriate value from within the square root in the formula
            float root = verticalVelocityPow + multiplier;

            float squareRoot = Mathf.Sqrt(root);

            // Same as (vy + sqrt) / g. Example: vy = 10, h = 0, g = 9.81 gives about 2.04 s.
            float time = (-squareRoot - verticalVelocity) / -Physics.gravity.magnitude;

            return time;
        }

        /// <summary>
        /// Return launch velocity along the given direction
        /// </summary>
        public static Vector3 GetVelocity(Vector3 dir, Vector3 sourcePos, Vector3 destinationPos, float angle)
        {
            float radians = angle * Mathf.Deg2Rad;

            //get the delta X and Z position components of our projectile
            Vector3 sourceToTarget = destinationPos - sourcePos;

            //flatten it by only getting the horizontal part
            sourceToTarget.y = 0;

            // Horizontal distance only; height is handled by dy.
            float dXZ = sourceToTarget.magnitude;

            // Speed for angle a comes from v^2 = g*d^2*(1 + tan^2 a) / (2*(d*tan a - dy)).
            float halfGravityDistanceSq = 0.5f * Physics.gravity.magnitude * (dXZ * dXZ);

            //get the tan square and add 1 to it
            float tanSquare = Mathf.Tan(radians) * Mathf.Tan(radians) + 1;

            float numerator = halfGravityDistanceSq * tanSquare;

            //get the height difference between the two positions
            float dy = destinationPos.y - sourcePos.y;

            //denominator in our velocity formula
            float denominator = dXZ * Mathf.Tan(radians) - dy;

            float speedSquared = numerator / denominator;

            //take the square root to get the speed and scale the direction
            float speed = Mathf.Sqrt(speedSquared);

            // dir is expected to be a unit vector so that its length equals the speed.
            return speed * dir;
        }

        /// <summary>
        /// Like GetTrajectory but also returns mass and velocity. On an unreachable target it
        /// returns data without a trajectory.
        /// </summary>
        public static ThrowData CalcThrow(float mass, Vector3 startPos, Vector3 targetPos, int numOfPoints, float angle = 45f)
        {
            ThrowData data = new ThrowData();

            Vector3 dir = Quaternion.Euler(-angle, -Tools.AngleAroundAxis(targetPos - startPos, Vector3.forward, Vector3.up), 0f) * Vector3.forward;

            data.velocity = GetVelocity(dir, startPos, targetPos, angle);

            data.mass = mass;

            if (float.IsNaN(data.velocity.magnitude) || data.velocity == Vector3.zero)
                return data;
            

            float totalTime = TimeToReachTarget(data.velocity, angle, startPos.y, targetPos.y);

            // At least three points, so the curve has a start, a middle and an end and the divisor
            // is never zero.
            if (numOfPoints < 3)
                numOfPoints = 3;

            data.trajectory = new Vector3[numOfPoints];

            for (int i = 0; i < numOfPoints; i++)
            {
                float t = totalTime * ((float)i / (float)(numOfPoints - 1));

                float x = data.velocity.x * t;
                float y = (data.velocity.y * t) + (0.5f * Physics.gravity.y * (t * t));
                float z = data.velocity.z * t;

                data.trajectory[i] = startPos + new Vector3(x, y, z);
            }

            return data;
        }
    }
}
