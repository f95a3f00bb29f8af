/*
 * A MonoBehaviour whose Start and Update have empty bodies.
 */
using UnityEngine;

public class UIBtnIncrementAction : MonoBehaviour {

    private void Start()
    {
    }

    private void Update()
    {
    }
}
