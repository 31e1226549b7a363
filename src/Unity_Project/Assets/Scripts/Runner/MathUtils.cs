/// <summary>
/// Maps a value linearly from one range to another without clamping. For example, Map(5, 0, 10,
/// 100, 200) = 100 + 5 * 100 / 10 = 150. Equal fromMin and fromMax divide by zero.
/// </summary>
public static class MathUtils
{
	public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
	}
}
