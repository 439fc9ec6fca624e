using UnityEngine;


/// <summary>
/// Each packing method yields an integer of at most 24 bits, stored as a float, so it stays exact
/// in the float's 24-bit significand.
/// </summary>
public static class Packer
{
	/// <summary>
	/// Packs four values in the 0..1 range into a float, using 6 bits (64 levels) per value.
	/// </summary>

	public static float ToFloat (float x, float y, float z, float w)
	{
		x = (x < 0.0f ? 0.0f : (1.0f < x ? 1.0f : x));
		y = (y < 0.0f ? 0.0f : (1.0f < y ? 1.0f : y));
		z = (z < 0.0f ? 0.0f : (1.0f < z ? 1.0f : z));
		w = (w < 0.0f ? 0.0f : (1.0f < w ? 1.0f : w));

		// Example: x=1, y=0, z=0, w=1 packs to (63<<18)|63 = 16515135. Each channel keeps 64
		// levels, from 0 to 63.
		return ((Mathf.FloorToInt(w * 63f) << 18) | (Mathf.FloorToInt(z * 63f) << 12) | (Mathf.FloorToInt(y * 63f) << 6) | Mathf.FloorToInt(x * 63f));
	}

	/// <summary>
	/// Packs the specified Vector4. Uses 6 bits per channel
	/// </summary>

	public static float ToFloat (Vector4 factor)
	{
		// Clamping here repeats what the four-value overload already does, so out-of-range
		// components give the same result either way.
		return ToFloat(Mathf.Clamp01(factor.x),
			Mathf.Clamp01(factor.y), Mathf.Clamp01(factor.z), Mathf.Clamp01(factor.w));
	}

	/// <summary>
	/// Packs the specified Vector3.
	/// </summary>

	public static float ToFloat (float x, float y, float z)
	{
		x = (x < 0.0f ? 0.0f : (1.0f < x ? 1.0f : x));
		y = (y < 0.0f ? 0.0f : (1.0f < y ? 1.0f : y));
		z = (z < 0.0f ? 0.0f : (1.0f < z ? 1.0f : z));
		// Uses three 8-bit channels (256 levels each). For example, x=1, y=1, z=0 packs to
		// (255<<8)|255 = 65535.
		return (Mathf.FloorToInt(z * 255f) << 16) | (Mathf.FloorToInt(y * 255f) << 8) | (Mathf.FloorToInt(x * 255f));
	}


	/// <summary>
	/// Packs the specified Vector2.
	/// </summary>

	public static float ToFloat (float x, float y)
	{
		x = (x < 0.0f ? 0.0f : (1.0f < x ? 1.0f : x));
		y = (y < 0.0f ? 0.0f : (1.0f < y ? 1.0f : y));
		// Uses two 12-bit channels (4096 levels each). For example, x=1, y=0 packs to 4095.
		return (Mathf.FloorToInt(y * 4095f) << 12) | Mathf.FloorToInt(x * 4095f);
	}
}
