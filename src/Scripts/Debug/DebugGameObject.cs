/*
 * Deactivates its own object on Awake, so it stays hidden until something else activates it.
 */
using UnityEngine;

public class DebugGameObject : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
