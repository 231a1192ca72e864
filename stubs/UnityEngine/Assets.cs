// Stand-in for the Unity engine's art assets and camera (not Unity): blank placeholders that keep
// what the code sets on them. Missing art stays blank.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Sprite : Object { }

	public class Texture : Object { }

	/// <summary>Keeps the pixels it is given; nothing is uploaded anywhere.</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { pixels = new Color[width * height]; }

		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		public void Apply() { }
	}

	/// <summary>Keeps the shader properties set on it by name; a copy takes them along.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Material source)
		{
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}
		public Material(Shader shader) { }
		internal Material() { }

		public void SetFloat(string name, float value) { properties[name] = value; }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { properties[name] = value; }
	}

	public class Shader : Object { }

	/// <summary>
	/// A perspective camera at its transform, looking along its forward axis, over the whole
	/// screen. Screen and viewport points map to rays and back with the same projection.
	/// </summary>
	public class Camera : Behaviour
	{
		const float FieldOfView = 60f;

		float TanHalfFov { get { return Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }

		public Ray ViewportPointToRay(Vector3 viewport)
		{
			float t = TanHalfFov;
			var local = new Vector3((viewport.x * 2f - 1f) * t * Aspect, (viewport.y * 2f - 1f) * t, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}

		public Ray ScreenPointToRay(Vector3 screen)
		{
			return ViewportPointToRay(new Vector3(screen.x / Screen.width, screen.y / Screen.height, 0f));
		}

		/// <summary>x, y in 0..1 across the view; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			float t = TanHalfFov;
			float z = local.z != 0f ? local.z : 1E-05f;
			return new Vector3((local.x / (z * t * Aspect) + 1f) * 0.5f, (local.y / (z * t) + 1f) * 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 v = WorldToViewportPoint(world);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
	}
}
