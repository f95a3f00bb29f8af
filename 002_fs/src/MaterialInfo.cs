/*
 * Holds per-surface settings built from a Value of parameters: footstep clips, physic material,
 * audibility, ricochet values, and impact effects and sounds. The constructor reads every key
 * once. Impact effects and sounds are resolved through InfoManager right away, while footstep
 * clips are kept as paths and loaded by GetRandomClip the first time each slot is picked. The
 * GetRandom methods pick with UnityEngine.Random.Range; its integer form excludes the upper bound,
 * so any index from 0 to Length-1 can come out.
 */
using UnityEngine;

namespace fs
{
    public class MaterialInfo
    {
        public MaterialType type
        {
            get
            {
                return m_pType;
            }
        }

        public PhysicMaterial physicMaterial
        {
            get
            {
                return m_pPhysicMaterial;
            }
        }

        public float audibleDistance
        {
            get
            {
                return m_pAudibleDistance;
            }
        }

        public float footStepsVolumeFactor
        {
            get
            {
                return m_pFootStepsVolumeFactor;
            }
        }

        public float ricochetAngle
        {
            get
            {
                return m_pRicochetAngle;
            }
        }

        public float ricochetChance
        {
            get
            {
                return m_pRicochetChance;
            }
        }

        public float ricochetDamageMultiplier
        {
            get
            {
                return m_pRicochetDamageMultiplier;
            }
        }

        public MaterialInfo(Value parameters)
        {
            m_pType = (MaterialType)parameters["material_type"].ToInt();

            // Only paths are stored here. The clip arrays start full of nulls and are filled on
            // demand in GetRandomClip.
            m_pRunPaths = parameters["run"].ToList().ToList<string>().ToArray();
            m_pRun = new AudioClip[m_pRunPaths.Length];

            m_pWalkPaths = parameters["walk"].ToList().ToList<string>().ToArray();
            m_pWalk = new AudioClip[m_pWalkPaths.Length];

            // If the physic_material key is missing, an empty name is passed to InfoManager.
            m_pPhysicMaterial = InfoManager.GetPhysicMaterial(parameters.GetValue<string>("physic_material", string.Empty));

            // These keys are read through the indexer and Value's conversion to float, which
            // overwrites the field defaults below. Only the ricochet keys further down have
            // fallbacks of their own.
            m_pAudibleDistance = parameters["audible_distance"];
            m_pFootStepsVolumeFactor = parameters["foot_steps_volume_factor"];

            int[] impacts = parameters["bullet_impacts"].ToArray<int>();
            m_pBulletImpacts = new EffectInfo[impacts.Length];
            for (int i = 0; i < impacts.Length; i++)
            {
                m_pBulletImpacts[i] = InfoManager.GetImpactInfo(impacts[i]);
            }

            string[] bulletImpactsSounds = parameters["bullet_impacts_sounds"].ToArray<string>();
            m_pBulletImpactsSounds = new AudioItemInfo[bulletImpactsSounds.Length];
            for (int i = 0; i < bulletImpactsSounds.Length; i++)
            {
                m_pBulletImpactsSounds[i] = InfoManager.GetImpactAudioInfo(bulletImpactsSounds[i]);
            }

            string[] meleeImpactsSounds = parameters["melee_impacts_sounds"].ToArray<string>();
            m_pMeleeImpactsSounds = new AudioItemInfo[meleeImpactsSounds.Length];
            for (int i = 0; i < meleeImpactsSounds.Length; i++)
            {
                m_pMeleeImpactsSounds[i] = InfoManager.GetImpactAudioInfo(meleeImpactsSounds[i]);
            }

            string[] unarmedImpactsSounds = parameters["unarmed_impacts_sounds"].ToArray<string>();
            m_pUnarmedImpactsSounds = new AudioItemInfo[unarmedImpactsSounds.Length];
            for (int i = 0; i < unarmedImpactsSounds.Length; i++)
            {
                m_pUnarmedImpactsSounds[i] = InfoManager.GetImpactAudioInfo(unarmedImpactsSounds[i]);
            }

            // Missing ricochet keys fall back to an 80 degree angle, a chance of 1 and a 0.5
            // damage multiplier.
            m_pRicochetAngle = parameters.GetValue<float>("ricochet_angle", 80f);
            m_pRicochetChance = parameters.GetValue<float>("ricochet_chance", 1f);
            m_pRicochetDamageMultiplier = parameters.GetValue<float>("ricochet_damage_multiplier", 0.5f);

            m_pRunVolumeFactor = parameters["run_volume_factor"];
            m_pWalkVolumeFactor = parameters["walk_volume_factor"];
            m_pCrouchVolumeFactor = parameters["crouch_volume_factor"];
        }

        public EffectInfo GetRandomBulletImpact()
        {
            return m_pBulletImpacts[Random.Range(0, m_pBulletImpacts.Length)];
        }

        /// <summary>
        /// Chooses the sound list by weapon class. Any ArmedType other than the three handled here
        /// returns null.
        /// </summary>
        public AudioItemInfo GetRandomArmedImpactSound(ArmedType armedType)
        {
            switch (armedType)
            {
            case ArmedType.Unarmed:
                return GetRandomUnarmedImpactSound();

            case ArmedType.Melee:
                return GetRandomMeleeImpactSound();

            case ArmedType.BulletWeapon:
                return GetRandomBulletImpactSound();
            }

            return null;
        }

        public AudioItemInfo GetRandomBulletImpactSound()
        {
            return m_pBulletImpactsSounds[Random.Range(0, m_pBulletImpactsSounds.Length)];
        }

        public AudioItemInfo GetRandomMeleeImpactSound()
        {
            return m_pMeleeImpactsSounds[Random.Range(0, m_pMeleeImpactsSounds.Length)];
        }

        public AudioItemInfo GetRandomUnarmedImpactSound()
        {
            return m_pUnarmedImpactsSounds[Random.Range(0, m_pUnarmedImpactsSounds.Length)];
        }

        /// <summary>
        /// Run picks from the run clips; every other movement type, crouch included, uses the walk
        /// clips. A slot that is still null is loaded from its path and cached, so picking index 2
        /// twice loads that clip only once.
        /// </summary>
        public AudioClip GetRandomClip(MovementType movementType)
        {
            AudioClip res = null;

            switch (movementType)
            {
            case MovementType.Run:
            {
                int randIndex = Random.Range(0, m_pRun.Length);
                if (m_pRun[randIndex] == null)
                    m_pRun[randIndex] = InfoManager.GetMaterialsSound(m_pRunPaths[randIndex]);

                res = m_pRun[randIndex];
                break;
            }

            default:
            {
                int randIndex = Random.Range(0, m_pWalk.Length);
                if (m_pWalk[randIndex] == null)
                    m_pWalk[randIndex] = InfoManager.GetMaterialsSound(m_pWalkPaths[randIndex]);

                res = m_pWalk[randIndex];
                break;
            }
            }

            return res;
        }

        /// <summary>
        /// Nulls each cached run clip, so GetRandomClip reloads a slot from its path the next time
        /// it is picked.
        /// </summary>
        public void UnloadResources()
        {
            for (int i = 0; i < m_pRun.Length; i++)
            {
                m_pRun[i] = null;
            }
        }

        /// <summary>
        /// Crouch and Walk have their own factors; Run and any other type use the run factor.
        /// </summary>
        public float GetMovementVolumeFactor(MovementType type)
        {
            switch (type)
            {
            case MovementType.Crouch:
                return m_pCrouchVolumeFactor;
            case MovementType.Walk:
                return m_pWalkVolumeFactor;
            default:
                return m_pRunVolumeFactor;
            }
        }

        /// <summary>
        /// Paths and clips share indexes: m_pWalk[i] caches the clip loaded from m_pWalkPaths[i],
        /// and the run arrays pair up the same way.
        /// </summary>
        private string[] m_pWalkPaths;
        private AudioClip[] m_pWalk;
        private string[] m_pRunPaths;
        private AudioClip[] m_pRun;
        private PhysicMaterial m_pPhysicMaterial = null;

        /// <summary>
        /// The constructor overwrites each of these defaults from the parameters.
        /// </summary>
        private MaterialType m_pType = MaterialType.Default;
        private float m_pFootStepsVolumeFactor = 1f;
        private float m_pAudibleDistance = 10f;
        private float m_pRicochetAngle = 90f;
        private float m_pRicochetChance = 1f;
        private float m_pRicochetDamageMultiplier = 0.5f;
        private float m_pRunVolumeFactor = 1f;
        private float m_pWalkVolumeFactor = 1f;
        private float m_pCrouchVolumeFactor = 1f;

        /// <summary>
        /// The impact arrays are filled in the constructor and keep the order of the ids and names
        /// in the parameters.
        /// </summary>
        private EffectInfo[] m_pBulletImpacts;
        private AudioItemInfo[] m_pBulletImpactsSounds;
        private AudioItemInfo[] m_pMeleeImpactsSounds;
        private AudioItemInfo[] m_pUnarmedImpactsSounds;
    }
}
