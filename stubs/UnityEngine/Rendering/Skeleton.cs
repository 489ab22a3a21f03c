// Stands in for Unity (UnityEngine): first declarations of textures, renderers, audio, video and web requests; their stand-in files fill them.
namespace UnityEngine
{
	public partial class Texture : Object { }
	public partial class Texture2D : Texture { }
	public partial class RenderTexture : Texture { }
	public partial class Sprite : Object { }
	public partial class Material : Object { }
	public partial class Shader : Object { }
	public partial class Mesh : Object { }
	public partial class Font : Object { }
	public partial class MeshFilter : Component { }
	public partial class Renderer : Component { }
	public partial class MeshRenderer : Renderer { }
	public partial class SpriteRenderer : Renderer { }
	public partial class LineRenderer : Renderer { }
	public partial class ParticleSystem : Component { }
	public partial class MaterialPropertyBlock { }
	public partial class Animation : Behaviour { }
	public partial class AudioClip : Object { }
	public partial class AudioSource : Behaviour { }
	public partial class AudioListener : Behaviour { }
	public partial class AssetBundle : Object { }
	public partial class WWW { }
	public partial class WWWForm { }
}
namespace UnityEngine.Audio
{
	public partial class AudioMixer : Object { }
	public partial class AudioMixerGroup : Object { }
}
namespace UnityEngine.Video
{
	public partial class VideoPlayer : Behaviour { }
}
namespace UnityEngine.Networking
{
	public partial class UnityWebRequest { }
	public partial class DownloadHandler { }
}
