/*
 * Each time the object is enabled, calls whichever of its three callbacks are assigned, in the
 * order void, bool, float, and discards the returned bool and float values.
 */
using UnityEngine;

namespace fs
{
    public class UIOptionsOnEnableValue : MonoBehaviour
    {
        public delegate bool BoolDelegate();
        public delegate float FloatDelegate();

        public EventDelegate.Callback callbackVoid;
        public BoolDelegate callbackBool;
        public FloatDelegate callbackFloat;

        private void OnEnable()
        {
            if (callbackVoid != null)
                callbackVoid();
            if (callbackBool != null)
                callbackBool();
            if (callbackFloat != null)
                callbackFloat();
        }
    }
}
