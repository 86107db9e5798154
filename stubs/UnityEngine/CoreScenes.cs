// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and AsyncOperation (not Unity's code).
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> done;
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else done += value; }
            remove { done -= value; }
        }
        internal void Finish()
        {
            isDone = true;
            var d = done;
            done = null;
            d?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded && Engine.scenes.Contains(data);
        public bool IsValid() => data != null;
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(Engine.scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.FirstOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.active = scene.data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.IsRegistered(name)) { Debug.LogError($"Scene '{name}' couldn't be loaded because it is not registered."); return null; }
            var op = new AsyncOperation();
            Engine.Queue(op, () =>
            {
                if (mode == LoadSceneMode.Single) foreach (var s in Engine.scenes.ToArray()) Engine.Unload(s);
                Engine.LoadScene(name);
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) { Debug.LogError("Scene to unload is invalid."); return null; }
            var op = new AsyncOperation();
            // Unlike Unity, which will not unload the last loaded scene, this stub queues the
            // unload with no such check.
            Engine.Queue(op, () => Engine.Unload(scene.data));
            return op;
        }
    }
}
