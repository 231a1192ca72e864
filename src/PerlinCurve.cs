using UnityEngine;

namespace IXTADOR
{
	/// <summary>
	/// The sideways wobble of a Perlin projectile: two 1-D gradient noises (x across the flight,
	/// y up) seeded per shot, faded in and out so the projectile leaves and lands on its line.
	/// </summary>
	public class PerlinCurve
	{
		Vector2 amplitude;
		float frequency;
		float[] gradientsX = new float[0];
		float[] gradientsY = new float[0];

		public void Generate(ProtoPerlinCurve data, int seed)
		{
			amplitude = data.amplitude;
			frequency = Mathf.Max(1.0f, data.frequency);
			int count = Mathf.CeilToInt(frequency) + 2;
			var random = new System.Random(seed);
			gradientsX = new float[count];
			gradientsY = new float[count];
			for (int i = 0; i < count; i++)
			{
				gradientsX[i] = (float)(random.NextDouble() * 2.0 - 1.0);
				gradientsY[i] = (float)(random.NextDouble() * 2.0 - 1.0);
			}
		}

		/// <summary>
		/// The offset at progress 0..1 along the flight (outside that range it is clamped).
		/// </summary>
		public Vector2 Eval(float progress)
		{
			if (gradientsX.Length == 0)
			{
				return Vector2.zero;
			}
			progress = Mathf.Clamp01(progress);
			float envelope = Mathf.Sin(progress * Mathf.PI);
			float t = progress * frequency;
			return new Vector2(Noise(gradientsX, t) * amplitude.x, Noise(gradientsY, t) * amplitude.y) * envelope;
		}

		static float Noise(float[] gradients, float t)
		{
			int i = Mathf.Min(Mathf.FloorToInt(t), gradients.Length - 2);
			float f = t - i;
			float a = gradients[i] * f;
			float b = gradients[i + 1] * (f - 1.0f);
			float s = f * f * (3.0f - 2.0f * f);
			return 2.0f * Mathf.Lerp(a, b, s);
		}
	}
}
