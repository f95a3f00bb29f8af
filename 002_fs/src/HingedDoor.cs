/*
 * A swinging door that turns about its local Y axis between the rotation it has on Awake and that
 * rotation turned by range degrees. Open and Close set the target and status, switch the door to
 * trigger mode and start the Proccess coroutine unless one is already running; a running one
 * simply heads for the new target. Proccess turns the door at 180 degrees per second, sets the
 * final status and keeps the door a trigger while the player overlaps it.
 */
using System.Collections;
using UnityEngine;

using fastJSON;

namespace fs
{
    [AddComponentMenu("CyroZo/Other/Hinged Door")]
    public class HingedDoor : Door
    {
        /// <summary>
        /// Degrees per unit of CoreManager.deltaTime; at this speed a 90-degree swing takes 0.5.
        /// </summary>
        private const float C_SPEED = 180f;

        private Quaternion m_pTargetRotation;
        private Quaternion m_pOpenRotation;
        private Quaternion m_pCloseRotation;

        public HingedDoor() : base() { }

        protected override void Awake()
        {
            base.Awake();

            // The closed pose is whatever the door has on Awake. The open pose is known only once
            // Spawn has range.
            m_pCloseRotation = rotation;
            m_pOpenRotation = m_pCloseRotation;
            m_pTargetRotation = m_pCloseRotation;
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);

            // For example, range 90 puts the open pose 90 degrees about local Y; a negative range
            // swings the other way.
            m_pOpenRotation = m_pCloseRotation * Quaternion.Euler(new Vector3(0f, range, 0f));
            if (status == DoorStatus.Closed) {
                CloseImmediately();
            }
            else {
                OpenImmediately();
            }
        }

        protected override bool OpenImmediately()
        {
            status = DoorStatus.Opened;
            m_pTargetRotation = m_pOpenRotation;
            rotation = m_pTargetRotation;
            SetTrigger(false);
            return true;
        }

        protected override bool CloseImmediately()
        {
            status = DoorStatus.Closed;
            m_pTargetRotation = m_pCloseRotation;
            rotation = m_pTargetRotation;
            SetTrigger(false);
            return true;
        }

        protected override bool Open()
        {
            if (!canOpen)
            {
                // Only a locked door plays the locked sound; other refusals are silent.
                if (isLocked) {
                    PlayLockedSound();
                }
                return false;
            }

            // The swing sound plays only when the door starts from fully closed, not when it
            // reverses a closing door.
            if (status == DoorStatus.Closed) {
                PlayActivationSound();
            }

            m_pTargetRotation = m_pOpenRotation;
            status = DoorStatus.Opening;
            // The door stays in trigger mode for the whole motion, and Proccess switches it back
            // off at the end.
            SetTrigger(true);
            
            if (m_pCoroutine == null || !m_pCoroutine.isInProccess) {
                m_pCoroutine = Coroutine.StartCoroutineWithResult(this, Proccess());
            }
            return true;
        }

        protected override bool Close()
        {
            if (!canClose)
                return false;

            if (status == DoorStatus.Opened) {
                PlayActivationSound();
            }

			m_pTargetRotation = m_pCloseRotation;
            status = DoorStatus.Closing;
            SetTrigger(true);
            
            if (m_pCoroutine == null || !m_pCoroutine.isInProccess) {
                m_pCoroutine = Coroutine.StartCoroutineWithResult(this, Proccess());
            }
            return true;
        }

        private IEnumerator Proccess()
        {
            while (true)
            {
                if (rotation == m_pTargetRotation)
                    break;

                rotation = Quaternion.RotateTowards(rotation, m_pTargetRotation, CoreManager.deltaTime * C_SPEED);
                yield return null;
            }

            // The final status follows the direction the door was moving.
            if (status == DoorStatus.Opening)
                status = DoorStatus.Opened;
            else
                status = DoorStatus.Closed;

            Player p = Player.instance;
            // The door stays a trigger until the player leaves its bounds, so it never closes
            // solid around the player; a toggle meanwhile swings it again.
            while (p != null && p.bounds.Intersects(bounds) && rotation == m_pTargetRotation) {
                yield return null;
            }
            // A toggle during the wait changed the target, so the swing runs again as a nested
            // coroutine, and this one ends with it.
            if (rotation != m_pTargetRotation) {
                yield return Proccess();
                yield break;
            }
            SetTrigger(false);
        }
    }
}
