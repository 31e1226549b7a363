/*
 * Holds an inventory item's display data as an asset. Init derives NameSafe by lowercasing the
 * name and deleting asterisks, spaces, quotes and slashes.
 */
using System;
using UnityEngine;

[Serializable]
public class InventoryItem : ScriptableObject
{
    public string Name;
    public string NameSafe;
    public string AssetAddress;
    public string Description;

    public Sprite ThumbnailCloseup;

    public Sprite ZoomCloseupOverride;

    public void Init(string nameIn, string descriptionIn)
    {
        Name = nameIn;
        // Only these characters are removed; for example "Mr. O'Neil" becomes "mr.oneil", keeping
        // the dot.
        var toRemove = new[] {"*", " ", "'", "\"", @"\", "/" };
        NameSafe = nameIn.ToLower();
        foreach (var s in toRemove)
        {
            NameSafe = NameSafe.Replace(s, string.Empty);
        }

        Description = descriptionIn;
    }

    public void SetAddress(string addressIn)
    {
        AssetAddress = addressIn;
    }
}
