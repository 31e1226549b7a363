/*
 * Represents one clickable grid cell. It remembers its lane and row, reports mouse clicks through
 * the callback given to Init, and holds at most one projectile at a time.
 */
using System;
using UnityEngine;

public class EditorTile : MonoBehaviour
{
    private int lane;
    private int row;
    
    // Events
    private Action onClickAction;

    // Getters
    public Projectile tileProjectile
    {
        get;
        private set;
    }

    public void Init(int lane, int row, Action onClick)
    {
        this.lane = lane;
        this.row = row;
        onClickAction = onClick;
        // OnMouseDown only fires on objects that have a collider, so Init adds one.
        gameObject.AddComponent<PolygonCollider2D>();

    }

    private void OnMouseDown()
    {
        onClickAction?.Invoke();
    }

    public void SetProjectile(Projectile projectileIn)
    {
        // Setting a new projectile destroys the previous projectile's GameObject. Passing null
        // just clears the tile.
        if (tileProjectile != null)
        {
            Destroy(tileProjectile.gameObject);
        }
        tileProjectile = projectileIn;
    }
}
