// Stand-in for the Unity engine: the members this plugin uses.
using System;

namespace UnityEngine
{
	public class MonoBehaviour
	{
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude => MathF.Sqrt(x * x + y * y);
	}

	public static class Mathf
	{
		/// <summary>Gradient noise in 0..1 over a unit grid, the same in every process.</summary>
		public static float PerlinNoise(float x, float y)
		{
			int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
			float xf = x - xi, yf = y - yi;
			float u = xf * xf * (3 - 2 * xf), v = yf * yf * (3 - 2 * yf);
			float bottom = Lerp(Gradient(xi, yi, xf, yf), Gradient(xi + 1, yi, xf - 1, yf), u);
			float top = Lerp(Gradient(xi, yi + 1, xf, yf - 1), Gradient(xi + 1, yi + 1, xf - 1, yf - 1), u);
			return Lerp(bottom, top, v) * 0.5f + 0.5f;
		}

		private static float Lerp(float a, float b, float t) => a + (b - a) * t;

		private static float Gradient(int xi, int yi, float x, float y)
		{
			uint hash = (uint)(xi * 374761393 + yi * 668265263);
			hash = (hash ^ (hash >> 13)) * 1274126177;
			hash ^= hash >> 16;
			return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// In this stub the warning goes to standard output with a prefix; Unity sends it to its
		/// log as a warning.
		/// </summary>
		public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
	}
}
