// Stand-in for Unity's SceneManager and AsyncOperation (UnityEngine.SceneManagement): a load asks the host to build the named scene at the end of the frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction { }
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
		public static AsyncOperation LoadSceneAsync(string sceneName) { Host.pendingScene = sceneName; return new AsyncOperation(); }
	}
}
