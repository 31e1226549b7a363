/*
 * Base class for track hazards. Each hazard sits on an IsometricObject, moves by passing OnMove to
 * it, and exposes a collider size set in Init. The player collision hook does nothing here, and
 * subclasses override Init, OnMove and OnPlayerCollided.
 */
using UnityEngine;

[RequireComponent(typeof(IsometricObject))]
public class Projectile : MonoBehaviour
{
    [field: SerializeField]
    public ProjectileType ProjectileType { get; private set; }

    [field: SerializeField]
    public float ProjectileLaunchDelay { get; private set; }

    [field: SerializeField]
    public float AdditionalSpeed { get; private set; } = 5f;
    
    protected IsometricObject _isometricObject;

    public float ColliderSize { get; protected set; }

    public IsometricObject IsometricTransform
    {
	    get
	    {
		    if (_isometricObject == null)
		    {
				return _isometricObject = GetComponent<IsometricObject>();
		    }

		    return _isometricObject;
	    }
    }
    
    public Vector2 CartesianPos {
        get => IsometricTransform.CartesianRect.center; 
        // Writing this property only changes the rect center. The transform is not reprojected
        // until SetPos or Move runs.
        set => IsometricTransform.CartesianRect.center = value;
    }

    public virtual void Init()
    {
        ColliderSize = 0.5f;
    }

    public virtual void OnMove(Vector2 moveAmount)
    {
        IsometricTransform.Move(moveAmount);
    }

    public virtual void OnPlayerCollided(Player player)
    {

    }
}
