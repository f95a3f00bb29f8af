/*
 * Every frame, sets this object's rotation to the main camera's forward direction.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour {

    void Update() {
        transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward);
    }
}
