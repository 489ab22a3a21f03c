// Stands in for Unity (UnityEngine.SceneManagement): the namespace that three files name in a using line; they call nothing of it (scenes are built in code).
namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager { }
}
