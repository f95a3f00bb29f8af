/*
 * Fades a set of renderers between their normal look and a partly transparent look by swapping
 * material shaders and animating alpha. Activate maps every request, including Toggle, onto four
 * states. Inactive and Active are applied at once. Activation and Deactivation switch to the
 * transparent shader and hand the alpha ramp to the Proccess coroutine, which moves alpha each
 * frame and settles the state when it arrives. Normal shaders come either from m_normalShader or
 * from per-material shaders captured in Awake, and restoring matches the captured ones by material
 * position.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace fs
{
    [AddComponentMenu("CyroZo/Triggers/Transparent")]
    public sealed class TransparentTrigger : Trigger
    {
        /// <summary>
        /// Alpha change per unit of CoreManager.deltaTime during a fade.
        /// </summary>
        const float ACTIVATION_SPEED = 6;

        /// <summary>
        /// ALPHA_MIN is the snap tolerance at the transparent end and also the smallest deferred
        /// delay that counts. ALPHA_MAX is the opaque end where a fade-out completes.
        /// </summary>
        const float ALPHA_MIN = 0.01f;
        const float ALPHA_MAX = 0.99f;

        /// <summary>
        /// m_alpha is the configured transparent target. m_pAlpha is the alpha currently applied,
        /// which Proccess animates.
        /// </summary>
        public float m_alpha = 0.35f;
        float m_pAlpha = 0.35f;

        public List<Renderer> m_renderers = new List<Renderer>();
        public Shader m_normalShader;
        /// <summary>
        /// Seconds to wait once before a fade-out begins; values below ALPHA_MIN disable the wait.
        /// </summary>
        public float m_deferredDeactivation;
        Shader m_transparentShader;

        /// <summary>
        /// Original shaders per renderer, one per material index. Filled in Awake only when
        /// m_normalShader is null, and read when restoring in that case.
        /// </summary>
        Dictionary<Renderer , List<Shader> > m_pRenderersShaders = new Dictionary<Renderer , List<Shader> >();

        Coroutine m_pCoroutine;
        ActivationType m_pState = ActivationType.Inactive;

        protected override void Awake()
        {
            base.Awake();

            // Loaded by resource path; it replaces every material's shader while the trigger is
            // transparent or fading.
            m_transparentShader = Resources.Load<Shader>("misc/shaders/Alpha-Bumped-Z");

            // An empty inspector list falls back to the renderers on this object and its children.
            if (m_renderers.IsEmpty())
                m_renderers.AddRange(GetComponentsInChildren<Renderer>());

            if (m_normalShader == null)
            {
                List<Shader> shaders;

                foreach (Renderer renderer in m_renderers)
                {
                    shaders = new List<Shader>();

                    // Renderer.materials returns this renderer's own material instances, so
                    // capturing and later swapping shaders affects only this renderer.
                    for (int i = 0; i < renderer.materials.Length; i++)
                    {
                        shaders.Add(renderer.materials[i].shader);
                    }

                    m_pRenderersShaders[renderer] = shaders;
                }
            }

            m_pAlpha = m_alpha;
        }

        public override bool Activate(ActivationData data)
        {
            // Toggle picks a target from the current state. A fade toward transparency reverses
            // into a fade back. Active and Deactivation snap straight to Inactive, and Inactive
            // snaps straight to Active.
            if (data.type == ActivationType.Toggle)
            {
                if (m_pState == ActivationType.Activation)
                {
                    data.type = ActivationType.Deactivation;
                }
                else if (m_pState == ActivationType.Active)
                {
                    data.type = ActivationType.Inactive;
                }
                else if (m_pState == ActivationType.Deactivation)
                {
                    data.type = ActivationType.Inactive;
                }
                else if (m_pState == ActivationType.Inactive)
                {
                    data.type = ActivationType.Active;
                }
            }

            // A request matching the current state does nothing. Deactivation while already
            // Inactive is also ignored, so no coroutine starts.
            if (m_pState == ActivationType.Active && data.type == ActivationType.Active) return true;
            if (m_pState == ActivationType.Inactive && data.type == ActivationType.Inactive) return true;
            if (m_pState == ActivationType.Activation && data.type == ActivationType.Activation) return true;
            if (m_pState == ActivationType.Inactive && data.type == ActivationType.Deactivation) return true;

            if (data.type == ActivationType.Activation || data.type == ActivationType.Deactivation)
            {
                // Alpha resets to 1 only when starting from Inactive. Otherwise a reversal
                // mid-fade continues from the alpha already reached.
                SetShader(true , true , m_pState == ActivationType.Inactive , 1f);

                m_pState = data.type;

                // Only one coroutine runs at a time. A running one reads the new m_pState on its
                // next step instead of being restarted.
                if (m_pCoroutine == null || m_pCoroutine.isInProccess == false)
                {
                    m_pCoroutine = Coroutine.StartCoroutineWithResult(this, Proccess());
                }
            }
            else if (data.type == ActivationType.Active)
            {
                SetShader(true , true , true , m_alpha);

                m_pState = ActivationType.Active;
            }
            else if (data.type == ActivationType.Inactive)
            {
                SetShader(true , false , true , 1f);

                m_pState = ActivationType.Inactive;
            }

            return true;
        }

        /// <summary>
        /// setShader decides whether shaders are swapped, transparent decides which shader and in
        /// what order, and setAlpha stores alpha into m_pAlpha and applies it. With setAlpha false,
        /// materials keep their current alpha.
        /// </summary>
        void SetShader(bool setShader , bool transparent , bool setAlpha , float alpha)
        {
            if (setAlpha) m_pAlpha = alpha;

            if (transparent)
            {
                foreach (Renderer renderer in m_renderers)
                {
                    if (setShader)
                    {
                        for (int i = 0; i < renderer.materials.Length; i++)
                        {
                            renderer.materials[i].shader = m_transparentShader;
                        }
                    }

                    if (setAlpha)
                    {
                        for (int i = 0; i < renderer.materials.Length; i++)
                        {
                            Tools.SetAlpha(renderer.materials[i] , m_pAlpha);
                        }
                    }
                }
            }
            else
            {
                // Restoring writes alpha while the transparent shader is still assigned, then
                // swaps back to the normal shader.
                foreach (Renderer renderer in m_renderers)
                {
                    if (setAlpha)
                    {
                        for (int i = 0; i < renderer.materials.Length; i++)
                        {
                            Tools.SetAlpha(renderer.materials[i] , m_pAlpha);
                        }
                    }

                    if (setShader)
                    {
                        if (m_normalShader != null)
                        {
                            for (int i = 0; i < renderer.materials.Length; i++)
                            {
                                renderer.materials[i].shader = m_normalShader;
                            }
                        }
                        else
                        {
                            // Index i expects the renderer to have as many materials as when Awake
                            // captured them.
                            List<Shader> shaders = m_pRenderersShaders[renderer];

                            for (int i = 0; i < renderer.materials.Length; i++)
                            {
                                renderer.materials[i].shader = shaders[i];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per frame until a fade settles, then ends, leaving m_pCoroutine not in process
        /// so Activate can start a new one.
        /// </summary>
        IEnumerator Proccess()
        {
            bool deferredWaited = false;

            while (true)
            {
                ActivationType atype = m_pState;

                if (m_deferredDeactivation >= ALPHA_MIN && m_pState == ActivationType.Deactivation && m_pAlpha > m_alpha + ALPHA_MIN)
                {
                    atype = ActivationType.Activation;
                }

                if (m_pState == ActivationType.Activation)
                {
                    deferredWaited = false;
                    // Fades toward m_alpha. With m_alpha 0.35 and a delta of 1/60 s, each step is
                    // 0.1: from 1 it is 0.4 after six frames and 0.3 after seven, which is within
                    // 0.36, so it snaps to 0.35 and becomes Active.
                    m_pAlpha -= CoreManager.deltaTime * ACTIVATION_SPEED;

                    if (m_pAlpha <= m_alpha + ALPHA_MIN)
                    {
                        m_pAlpha = m_alpha;

                        if (m_pState == atype)
                        {
                            m_pState = ActivationType.Active;

                            SetShader(false, true, true, m_pAlpha);

                            break;
                        }
                        else
                        {
                            SetShader(false, true, true, m_pAlpha);
                        }
                    }
                    else
                    {
                        SetShader(false, true, true, m_pAlpha);
                    }
                }
                else if (m_pState == ActivationType.Deactivation)
                {
                    // deferredWaited is cleared whenever the Activation branch runs, so turning
                    // transparent again re-arms the delay for the next fade-out.
                    if (m_deferredDeactivation >= ALPHA_MIN && !deferredWaited)
                    {
                        // Waits once before the fade-out begins.
                        deferredWaited = true;
                        yield return new WaitForSeconds(m_deferredDeactivation);
                    }

                    m_pAlpha += CoreManager.deltaTime * ACTIVATION_SPEED;

                    // Fades toward opaque. From 0.35 at 0.1 per frame it is 0.95 after six frames
                    // and 1.05 after seven, which passes ALPHA_MAX, so it snaps to 1 and restores
                    // the normal shaders.
                    if (m_pAlpha >= ALPHA_MAX)
                    {
                        m_pAlpha = 1;
                        m_pState = ActivationType.Inactive;

                        SetShader(true , false , true , 1f);

                        break;
                    }
                    else
                    {
                        SetShader(false , true , true , m_pAlpha);
                    }
                }
                else
                {
                    // Any other state, set by Activate while the coroutine runs, ends the loop
                    // with the normal shaders restored at full opacity.
                    m_pState = ActivationType.Inactive;
                    SetShader(true, false, true, 1f);

                    break;
                }

                yield return null;
            }
        }

        #region Properties

        public override int type
        {
            get { return Types.TRIGGER_TRANSPARENT; }
        }

        #endregion
    }
}
