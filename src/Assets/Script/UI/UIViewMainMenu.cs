/*
 * Main menu view that reports the chosen play mode as a string and offers a delete-saves button.
 * WaitForModeSelectionAsync creates a new completion source, and the first client, host or single
 * click completes it with "client", "host" or "single". Clicks while nothing is awaiting are
 * dropped. The delete button removes map.json directly from the persistent data path, then asks
 * the world data provider to delete its own data without waiting for it.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using alrilix.core;

namespace alrilix.ui
{
    public class UIViewMainMenu : UIView
    {
        [Header("UI Buttons")]
        public Button singleButton;
        [Header("UI Buttons")]
        public Button clientButton;
        [Header("UI Buttons")]
        public Button hostButton;
        public Button deleteSavesButton;

        private UniTaskCompletionSource<string> selectionSource;

        public void Init(AsyncDataProvider<WorldData> dataProvider)
        {
            clientButton.onClick.AddListener(() => OnSelectMode("client"));
            hostButton.onClick.AddListener(() => OnSelectMode("host"));
            singleButton.onClick.AddListener(() => OnSelectMode("single"));

            deleteSavesButton.onClick.AddListener(() =>
            {
                // This handler deletes map.json itself; the world data is removed by the provider
                // call below.
                string path = Path.Combine(Application.persistentDataPath, "map.json");
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        Debug.Log($"Файл мира удалён: {path}");
                    }
                    else
                    {
                        Debug.Log($"Файл мира не найден для удаления: {path}");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Ошибка при удалении world.json: {e.Message}");
                }
                // Forget starts DeleteAsync and returns at once, so the click handler does not
                // wait for it to finish.
                dataProvider.DeleteAsync().Forget();
            });
        }

        private void OnSelectMode(string mode)
        {
            // A result is set only on a pending source, so further clicks after a choice are
            // ignored.
            if (selectionSource != null && !selectionSource.Task.Status.IsCompleted())
            {
                selectionSource.TrySetResult(mode);
            }
        }

        public async UniTask<string> WaitForModeSelectionAsync()
        {
            selectionSource = new UniTaskCompletionSource<string>();
            return await selectionSource.Task;
        }

        private void OnDestroy()
        {
            clientButton.onClick.RemoveAllListeners();
            hostButton.onClick.RemoveAllListeners();
            deleteSavesButton.onClick.RemoveAllListeners();
        }
    }
}
