// Stand-in for the game engine, which this machine lacks: plain data for the engine types the
// scripts use, and the frame time and screen that the engine would keep. It draws nothing.
namespace UnityEngine {
public struct Vector3
{
	public static readonly Vector3 zero = new Vector3 (0, 0, 0);

	public float x;
	public float y;
	public float z;

	public Vector3 (float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public override string ToString () {
		return "(" + x + ", " + y + ", " + z + ")";
	}
}

public struct Vector2
{
	public float x;
	public float y;

	public Vector2 (float x, float y) {
		this.x = x;
		this.y = y;
	}
}

/// <summary>
/// Holds the Euler angles it was made from.
/// </summary>
public struct Quaternion
{
	public Vector3 eulerAngles;

	public static Quaternion Euler (float x, float y, float z) {
		return new Quaternion { eulerAngles = new Vector3 (x, y, z) };
	}
}

public class Transform
{
	public Vector3 position;
	public Vector3 localPosition;
	public Quaternion rotation;
	public Vector3 localScale = new Vector3 (1, 1, 1);
}

public class MonoBehaviour
{
	public Transform transform = new Transform ();
}

/// <summary>
/// The time at the start of the frame, in seconds; whoever runs the frames moves it on.
/// </summary>
public static class Time
{
	public static float time;
}

public static class Screen
{
	public static float dpi = 160;
}
}
