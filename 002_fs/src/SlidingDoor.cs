/*
 * A door that slides along its forward axis between its Awake position and a point range units
 * ahead, or behind for a negative range. Open, Close and Activate reset the easing factor, set the
 * target and start Proccess unless it is already running. Proccess eases the door toward the
 * target, pauses while something blocks a closing door, and snaps it into place once it is within
 * 0.01.
 */
using System.Collections;
using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Other/Sliding Door")]
    public class SlidingDoor : Door
    {
        /// <summary>
        /// Rate at which the Lerp factor grows. With deltaTime 0.02 it rises by 0.005 a frame and
        /// would reach 1 after 4 seconds of motion, though the door usually snaps into place before
        /// that.
        /// </summary>
        private const float C_SPEED = 0.25f;

        /// <summary>
        /// Sign of the motion along forward, which Proccess uses as the sweep direction while
        /// closing. For example, range -2 puts the open point 2 behind, so closing moves forward
        /// with direction 1.
        /// </summary>
        private int m_pDirection;
        private float m_pElapsedTime;
        private Vector3 m_pTargetPosition;
        private Vector3 m_pOpenPosition;
        private Vector3 m_pClosePosition;

        public SlidingDoor () : base() { }

        protected override void Awake()
        {
            base.Awake();

            m_pClosePosition = m_pTransform.position;
            m_pOpenPosition = m_pClosePosition;
            m_pTargetPosition = m_pClosePosition;
        }

        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);

            m_pOpenPosition = m_pClosePosition + m_pTransform.forward * range;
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
            m_pTargetPosition = m_pOpenPosition;
            position = m_pTargetPosition;
            m_pDirection = range < 0f ? -1 : 1;
            return true;
        }

        protected override bool CloseImmediately()
        {
            status = DoorStatus.Closed;
            m_pTargetPosition = m_pClosePosition;
            position = m_pTargetPosition;
            m_pDirection = range < 0f ? 1 : -1;
            return true;
        }

        protected override bool Open()
        {
            if (!canOpen) {
                return false;
            }
            
            // Resetting the factor restarts the ease-in from the current position, including when
            // the door reverses mid-slide.
            m_pElapsedTime = 0f;
            // Unlike HingedDoor, the sliding sound plays on every start, and a locked door stays
            // silent.
            PlayActivationSound();
            
            m_pTargetPosition = m_pOpenPosition;
            m_pDirection = range < 0f ? -1 : 1;
            status = DoorStatus.Opening;
            
            if (m_pCoroutine == null || !m_pCoroutine.isInProccess) {
                m_pCoroutine = Coroutine.StartCoroutineWithResult(this, Proccess());
            }
            return true;
        }

        protected override bool Close()
        {
            if (!canClose) {
                return false;
            }
            
            m_pElapsedTime = 0f;
            PlayActivationSound();
            
            m_pTargetPosition = m_pClosePosition;
            m_pDirection = range < 0f ? 1 : -1;
            status = DoorStatus.Closing;
            
            if (m_pCoroutine == null || !m_pCoroutine.isInProccess) {
                m_pCoroutine = Coroutine.StartCoroutineWithResult(this, Proccess());
            }
            return true;
        }

        public override bool Activate(ActivationData data)
        {
            m_pElapsedTime = 0f;
            return base.Activate(data);
        }

        private IEnumerator Proccess()
        {
            while (true)
            {
                // Lerp rarely reaches exact equality, so a distance under 0.01 snaps the door onto
                // the target.
                if (position == m_pTargetPosition || Vector3.Distance(position, m_pTargetPosition) < 0.01f) {
                    position = m_pTargetPosition;
                    break;
                }

                RaycastHit hit;
                // Only a closing door checks for obstacles. Its rigidbody is swept 0.3 toward the
                // closed point, and a hit pauses the motion for 0.5 seconds and retries without
                // growing the factor.
                if (status == DoorStatus.Closing && GetComponent<Rigidbody>().SweepTest(m_pTransform.forward * m_pDirection, out hit, C_SWEEP_DISTANCE))
                {
                    yield return new WaitForSeconds(C_WAIT_AFHTER_COLLISION);
                    continue;
                }
                else
                {
                    m_pElapsedTime += CoreManager.deltaTime * C_SPEED;
                    // Lerp from the current position with a growing factor covers a rising share
                    // of the remaining gap each frame, so the slide starts slowly and speeds up.
                    position = Vector3.Lerp(position, m_pTargetPosition, m_pElapsedTime);

                    yield return null;
                }
            }

            if (status == DoorStatus.Opening)
                status = DoorStatus.Opened;
            else
                status = DoorStatus.Closed;
        }

        /// <summary>
        /// Sliding doors always report that they cannot be hit.
        /// </summary>
        public override bool canHit
        {
            get { return false; }
        }
    }
}
