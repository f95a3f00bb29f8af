/*
 * Base for scene objects that can be highlighted, activated and configured. Each instance gets its
 * own uid from Uid.Generate when it is created. Setup stores the parameter dictionary that
 * isSaveable later reads, and Spawn stores the ObjectInfo that internalInfo returns. Every
 * Activate and Toggle overload wraps its arguments in an ActivationData and ends in the one
 * virtual Activate, so a subclass overrides only that method. The capability flags here are off or
 * trivially true until a subclass overrides them.
 */
using UnityEngine;

namespace fs
{
    public abstract class BaseObject : CoreObject, IHighlightable
    {
        public Highlightable m_highlightObject;

        public string m_uid = Uid.Generate();
        public string m_spawnerUid = string.Empty;

        protected ValueDictionary m_pSetupParameters;
        private ObjectInfo m_pInternalInfo = null;

        protected BaseObject()
        {
        }

        /// <summary>
        /// Falls back to a Highlightable on the same GameObject when none was assigned, so both
        /// Highlight overloads have a target.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (m_highlightObject == null)
                m_highlightObject = GetComponent<Highlightable>();
        }

        public void Spawn(ObjectInfo info)
        {
            m_pInternalInfo = info;
        }

        public virtual string uid
        {
            get
            {
                return m_uid;
            }
            set
            {
                m_uid = value;
            }
        }

        public virtual string spawnerUid
        {
            get
            {
                return m_spawnerUid;
            }
            set
            {
                m_spawnerUid = value;
            }
        }

        /// <summary>
        /// Does nothing unless a subclass overrides canHighlight to return true, because the base
        /// property returns false.
        /// </summary>
        public virtual void Highlight()
        {
            if (m_highlightObject != null && canHighlight)
                m_highlightObject.Highlight();
        }

        public virtual void Highlight(Color color)
        {
            if (m_highlightObject != null && canHighlight)
                m_highlightObject.Highlight(color);
        }

        public virtual bool canHighlight
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The base accepts every request without doing anything, and all the overloads below end
        /// here.
        /// </summary>
        public virtual bool Activate(ActivationData data)
        {
            return true;
        }

        public bool Activate(ActivationType type)
        {
            return Activate(new ActivationData(type));
        }

        /// <summary>
        /// true maps to Activation and false to Deactivation. The activator decides whether
        /// ActivatorType becomes Entity or Object.
        /// </summary>
        public bool Activate(bool v, BaseObject activator)
        {
            return Activate(new ActivationData(v ? ActivationType.Activation : ActivationType.Deactivation, activator));
        }

        public bool Activate(bool v)
        {
            return Activate(new ActivationData(v ? ActivationType.Activation : ActivationType.Deactivation));
        }

        public bool Toggle()
        {
            return Activate(new ActivationData(ActivationType.Toggle));
        }

        public bool Toggle(BaseObject activator)
        {
            return Activate(new ActivationData(ActivationType.Toggle, activator));
        }

        public virtual bool canUse
        {
            get
            {
                return false;
            }
        }

        public virtual bool canAim
        {
            get
            {
                return false;
            }
        }

        public virtual bool isActivated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the "saveable" flag from the setup parameters. If Setup has not run yet, or the
        /// key is missing, the object counts as saveable.
        /// </summary>
        public virtual bool isSaveable
        {
            get
            {
                if (m_pSetupParameters != null)
                    return m_pSetupParameters.GetValue<bool>("saveable", true);
                else
                    return true;
            }
        }

        public ValueDictionary setupParameters
        {
            get
            {
                return m_pSetupParameters;
            }
        }

        public ObjectInfo internalInfo
        {
            get
            {
                return m_pInternalInfo;
            }
        }

        /// <summary>
        /// Keeps the dictionary reference itself and returns true; an override can refuse by
        /// returning false.
        /// </summary>
        public virtual bool Setup(ValueDictionary parameters)
        {
            m_pSetupParameters = parameters;
            return true;
        }
    }
}
