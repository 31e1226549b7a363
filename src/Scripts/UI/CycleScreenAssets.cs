/*
 * Each UpdateImage call shows the next sprite and wraps to the start. currIndex starts at 0, so
 * with three sprites successive calls show 1, 2, 0, 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class CycleScreenAssets : MonoBehaviour
{
    [SerializeField] protected Image image;
    [SerializeField] protected Sprite[] screenAssets;

    private int currIndex;

    public void UpdateImage()
    {
        currIndex++;

        if (currIndex >= screenAssets.Length)
        {
            currIndex = 0;
        }

        image.sprite = screenAssets[currIndex];
    }
}
