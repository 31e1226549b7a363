/*
 * Destroys the whole popup GameObject when Close is called.
 */
using UnityEngine;

public class PopupScreenBehavior : MonoBehaviour
{
    public void Close()
    {
        Destroy(gameObject);
    }
}
