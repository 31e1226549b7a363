/*
 * Base behaviour for a level tile: it looks up its SpriteRenderer and IsometricObject on first
 * use, takes its colours, row and gameplay flags in Init, and swaps its sprite between the normal
 * and darkened colour for highlighting. OnMove and OnPlayerCollided are empty hooks that tile
 * subclasses override to react to the player.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(IsometricObject))]
public class Tile : MonoBehaviour
{
    /// <summary>
    /// Backed by the serialized field below, so the type is set in the Inspector and is read-only
    /// to other classes.
    /// </summary>
    public TileType TileType { get { return _tileType; } private set { _tileType = value; } }
    [SerializeField]
    private TileType _tileType = default;

    public bool hurts { get; protected set; } = false; // Whether the tile should hurt the player
    public bool floor { get; protected set; } = false; // Whether the player walks on it
    public float colliderSize { get; protected set; }
    public int levelRowIndex { get; protected set; }

    /// <summary>
    /// Placeholder colours until Init replaces both.
    /// </summary>
    protected Color defaultCol = Color.white;
    protected Color darkenedCol = Color.magenta;

    public bool drawGizmo = false;

    protected SpriteRenderer _sprite;
    protected SpriteRenderer sprite
    {
        get
        {
            // Looked up once and cached; the RequireComponent attributes make sure the component
            // exists.
            if (_sprite == null)
            {
                _sprite = GetComponent<SpriteRenderer>();
            }
            return _sprite;
        }
    }

    protected IsometricObject _isometricObject;
    public IsometricObject IsometricTransform
    {
        get
        {
            if (_isometricObject == null)
            {
                _isometricObject = GetComponent<IsometricObject>();
            }
            return _isometricObject;
        }
    }

    public Vector2 CartesianPos
    {
        get { return IsometricTransform.CartesianRect.center; }

        set { IsometricTransform.CartesianRect.center = value; }
    }

    void Awake()
    {
    }

    public virtual void Init(Color color, int levelRow = -1)
    {
        levelRowIndex = levelRow;

        // Setup tile colors
        defaultCol = color;
        // Mixes 60% of the way toward red, e.g. white (1,1,1) becomes (1, 0.4, 0.4).
        darkenedCol = Color.Lerp(defaultCol, Color.red, 0.6f);

        // Resets the flags to plain-floor defaults; subclasses call this first and then override
        // what they need.
        hurts = false;
        floor = true;
        colliderSize = 1f;
        sprite.color = defaultCol;
    }

    public virtual void LevelEditorPreviewInit(Color color, int levelRow = -1)
    {
        Init(color, levelRow);
    }

    public virtual void SetHighlighted(bool flag)
    {
        sprite.color = flag ? darkenedCol : defaultCol;
    }

    public virtual void OnPlayerCollided(Player player)
    {

    }

    public virtual void OnMove(float playerDistance)
    {

    }

    public Bounds GetTileBounds()
    {
        return sprite.bounds;
    }

    /// <summary>
    /// Get the top point of tile using Bounds in world space. Mainly used to place player on the tile.
    /// </summary>
    public Vector3 GetTopPoint()
    {
        Vector3 pos = transform.position;
        // Extents are half the sprite's world size, so a sprite 2 units tall raises the point by 1
        // above the transform position.
        pos.y += sprite.bounds.extents.y;

        return pos;
    }

    void OnDrawGizmos()
    {
        if (drawGizmo)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.5f);
        }
    }
}
