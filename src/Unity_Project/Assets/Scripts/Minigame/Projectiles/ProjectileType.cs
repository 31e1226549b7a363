/// <summary>
/// Projectile kinds with fixed numbers. None is 0, so it is also the enum's default value.
/// </summary>
public enum ProjectileType
{
    None = 0,
    BouncingBall = 1,
    NinjaStar = 2,
    ShootingStar = 3
}
