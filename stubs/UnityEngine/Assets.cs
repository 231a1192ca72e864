// Stand-in for the Unity engine's art assets and camera (not Unity): blank placeholders that keep
// what the code sets on them. Missing art stays blank.
namespace UnityEngine
{
	public class Sprite : Object { }

	public class Texture : Object { }

	public class Material : Object
	{
		public Material(Material source) { name = source.name; }
		public Material(Shader shader) { }
		internal Material() { }
	}

	public class Shader : Object { }

	public class Camera : Behaviour { }
}
