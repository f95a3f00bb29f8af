/*
 * Carries one activation request: its kind, who caused it, and whether it should happen at once.
 * Every Activate and Toggle overload in BaseObject builds one of these and passes it to the
 * virtual Activate(ActivationData).
 */
using UnityEngine;

namespace fs
{
    public struct ActivationData
    {
        public ActivationType type;
        public ActivatorType activatorType;
        public BaseObject activatorObject;
        public bool immediately;

        /// <summary>
        /// True for both Active and Activation, so either one counts as a switch-on request; every
        /// other type gives false.
        /// </summary>
        public bool isActivate
        {
            get
            {
                return (type == ActivationType.Active) || (type == ActivationType.Activation);
            }
        }

        /// <summary>
        /// With no activator, the activator type is None and the object is null.
        /// </summary>
        public ActivationData(ActivationType type)
        {
            this.type = type;
            this.activatorType = ActivatorType.None;
            this.activatorObject = null;
            this.immediately = false;
        }

        public ActivationData(ActivationType type, BaseObject activator)
        {
            this.type = type;
            // Entities are told apart from other objects, so props can act for the entity.
            this.activatorType = activator is Entity ? ActivatorType.Entity : ActivatorType.Object;
            this.activatorObject = activator;
            this.immediately = false;
        }
    }
}
