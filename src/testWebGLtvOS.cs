/*
 * Logs a fixed message to the Unity console when this component starts.
 */
using UnityEngine;

public class testWebGLtvOS : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("Only for WebGL ot tvOS");
    }
}
