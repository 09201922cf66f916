// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes by name. There are no scene files: a load
// completes at once (an async one at the next frame, once allowed); whoever builds a scene's objects can listen to sceneLoaded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }

        public bool isLoaded => name != null && SceneManager._loaded.Contains(name);

        public bool IsValid() => isLoaded;
    }

    public static class SceneManager
    {
        internal static readonly List<string> _loaded = new List<string> { "" };
        private static string _active = "";
        private static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = _active };

        public static Scene GetSceneByName(string name) => new Scene { name = _loaded.Contains(name) ? name : null };

        // Single mode destroys every root object not kept by DontDestroyOnLoad, at the end of the frame as the engine does.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Transform root in Engine.Roots.ToArray())
                {
                    if (!root._gameObject._dontDestroyOnLoad)
                    {
                        Object.Destroy(root._gameObject);
                    }
                }
                _loaded.Clear();
                _active = sceneName;
            }
            // Any name loads here; Unity logs an error and loads nothing for a scene that is not
            // in the build settings.
            if (!_loaded.Contains(sceneName))
            {
                _loaded.Add(sceneName);
            }
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { _done = false, _activate = () => LoadScene(sceneName, mode) };
            _pending.Add(op);
            return op;
        }

        /// <summary>
        /// Unity destroys the unloaded scene's objects; this only drops the name from the loaded
        /// list and picks another active scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            _loaded.Remove(sceneName);
            if (_active == sceneName)
            {
                _active = _loaded.FirstOrDefault() ?? "";
            }
            return new AsyncOperation();
        }

        internal static void ActivatePending()
        {
            foreach (AsyncOperation op in _pending.Where(o => o.allowSceneActivation).ToList())
            {
                _pending.Remove(op);
                try
                {
                    op.Finish();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Reset()
        {
            _loaded.Clear();
            _loaded.Add("");
            _active = "";
            _pending.Clear();
            sceneLoaded = null;
        }
    }
}
