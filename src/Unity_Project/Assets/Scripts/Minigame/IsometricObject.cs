/*
 * Stores an object's logical position and size as a Cartesian Bounds. Whenever the position
 * changes through SetPos, Move or IsoPosition, it projects the center to an isometric local
 * position and adds a z value for depth sorting.
 */
using UnityEngine;


public class IsometricObject : MonoBehaviour
{
    public Bounds CartesianRect;

    // Getters
    public Vector2 IsoPosition
    {
        get => CartesianRect.center;
        set => SetPos(value);
    }

    public void SetPos(Vector2 posIn)
    {
        CartesianRect.center = posIn;

        Vector3 newLocalPos = CartesianToIso(CartesianRect.center);
        // z sorting
        newLocalPos.z = zSortLocalPosition(newLocalPos);

        // set local position to newly generated isoPosition
        transform.localPosition = newLocalPos;
    }

    public void Move(Vector2 moveVector)
    {
        SetPos(CartesianRect.center + (Vector3)moveVector);
    }

    public bool IntersetctsExtents(Bounds other)
    {
        return CartesianRect.Intersects(other);
    }

    public bool PointOverlapsUnit(Vector2 point)
    {
        // The test uses a 1 by 1 box around the center, not the size of CartesianRect.
        Bounds bounds = new Bounds(CartesianRect.center, Vector2.one);
        return bounds.Contains(point);
    }

    private Vector2 CartesianToIso(Vector2 cartesan)
    {
        // For example, Cartesian (1, 2) projects to (2 - 1, (1 + 2) / 2) = (1, 1.5).
        return new Vector2(cartesan.y - cartesan.x, (cartesan.x + cartesan.y)/2f);
    }

    private float zSortLocalPosition(Vector3 pointIn)
    {
        float minValue = 0f;
        float maxValue = -14.08f;

        float minDepth = 1;
        float maxDepth = 0;

        // The y bounds -14.08 and 0 are passed in the same order as the depths 0 and 1, so z
        // tracks the projected height between those ends.
        return MathUtils.Map(pointIn.y, maxValue, minValue, maxDepth, minDepth);
    }
}
