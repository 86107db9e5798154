/*
 * Holds two startup helpers: one forces "." as the decimal separator for the current thread's
 * culture, the other swaps the loaded scenes for a target scene while keeping the bootstrap scene.
 */
using Cysharp.Threading.Tasks;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace alrilix.bootstrap
{
    public static class Utilities
    {
        public static void SetGlobalization()
        {
            // Cloned because the current culture can be read-only; only this thread changes.
            // Example: under a culture using a comma, 1.5 would format as "1,5", and afterwards it
            // formats as "1.5".
            var threadCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            threadCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = threadCulture;
        }
        public static async UniTask LoadExclusiveAdditive(
            string targetSceneName,
            string bootstrapScene, bool setActive = false)
        {
            int countScenes = SceneManager.sceneCount;

            // With only one scene loaded there is nothing to unload, so the target is added
            // straight away.
            if (countScenes == 1)
            {
                await SceneManager.LoadSceneAsync(targetSceneName, LoadSceneMode.Additive);
                if (setActive)
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName(targetSceneName));
                return;
            }
            // Each scene whose name differs from bootstrapScene is unloaded; these unloads are
            // started but not awaited before the target load begins.
            for (int i = 0; i < countScenes; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name != bootstrapScene)
                    SceneManager.UnloadSceneAsync(scene.name);
            }
            await SceneManager.LoadSceneAsync(targetSceneName, LoadSceneMode.Additive);
            if (setActive)
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(targetSceneName));
        }
    }
}
