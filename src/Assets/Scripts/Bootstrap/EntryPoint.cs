/*
 * Boots the game: it fixes the thread's decimal separator, initializes localization, reads the
 * initial data, shows the main menu and waits for the player to pick a mode. The chosen mode goes
 * into the static field mode, and LoadWorld reads it later, so it must be set before the world
 * loads. Client mode asks for a server address, and single mode swaps in a loopback transport.
 * LoadWorld then replaces every loaded scene except the bootstrap scene with the voxel scene. It
 * starts networking as host or client and hands the world data to WorldSaver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using alrilix.core;
using alrilix.networking;
using alrilix.ui;

namespace alrilix.bootstrap
{
    public class EntryPoint : MonoBehaviour
    {
        /// <summary>
        /// bootstrapScene is the scene kept loaded while the game scene is swapped in;
        /// gameVoxelScene is loaded additively and made active.
        /// </summary>
        [SerializeField] private string bootstrapScene = "entry";
        [SerializeField] private string gameVoxelScene = "voxel";

        [SerializeField] private AsyncDataProvider<InitialData> initialDataProvider;
        [SerializeField] private AsyncDataProvider<WorldData> worldDataProvider;
        [SerializeField] private AsyncDataProvider<InventoryData> inventoryDataProvider;
        [SerializeField] private WorldCMS worldCMS;

        private UIFactory uiFactory;

        /// <summary>
        /// Compared against "host", "single" and "client"; in LoadWorld any value other than "host"
        /// or "single" takes the client path.
        /// </summary>
        public static string mode;

        private void Awake()
        {
            Utilities.SetGlobalization();
            // Started without awaiting, so Awake returns at once and the startup sequence
            // continues over later frames.
            StartGame().Forget();
        }

        private async UniTask StartGame()
        {
            Localization localization = FindFirstObjectByType<Localization>();
            localization.Init(Application.systemLanguage);

            InitialData initialData = await initialDataProvider.ReadAsync();
            Debug.Log("initial data readed " + JsonUtility.ToJson(initialData));

            var split_url = Application.absoluteURL.Split("?");

            List<string> param;
            if (split_url.Length <= 1)
                param = new();
            else
                param = split_url[1].Split("&").ToList();

            uiFactory = FindFirstObjectByType<UIFactory>();
            uiFactory.Init();

            var mainMenu = uiFactory.CreateUIView<UIViewMainMenu>("main-menu");
            mainMenu.Init(worldDataProvider);

            // Suspends until the menu reports a mode; the menu is destroyed only after that.
            mode = await mainMenu.WaitForModeSelectionAsync();
            Destroy(mainMenu.gameObject);

            if (mode == "client")
            {
                var addressInput = uiFactory.CreateUIView<UIViewAddressInput>("address-input");
                addressInput.Init();

                var networkManager = NetworkManager.singleton;
                string address = await addressInput.WaitForAddress();
                networkManager.networkAddress = address;
                Destroy(addressInput.gameObject);
            }
            else if (mode == "single")
            {
                NetworkManager.singleton.networkAddress = "localhost"; 
                // The loopback transport is set both as Transport.active and as the manager's
                // transport, so the host started in LoadWorld uses it instead of the transport
                // configured on the manager.
                var loopback = gameObject.AddComponent<LoopbackTransport>();
                Transport.active = loopback;
                NetworkManager.singleton.transport = loopback;
            }

            // Not awaited; StartGame ends as soon as world loading begins.
            LoadWorld(0, initialData).Forget();
        }

        private async UniTask LoadWorld(int seed, InitialData initialData)
        {
            {
                Debug.Log("Start loading world ");
                // Resets the time scale so the world runs at normal speed whatever value it had
                // before.
                Time.timeScale = 1;
                Localization.ClearOnLocalizationCodeChanged();

                // worldCMS is initialized before the world data is read and the game scene is
                // loaded.
                worldCMS.Init();
                WorldData worldData = await worldDataProvider.ReadAsync();

                await Utilities.LoadExclusiveAdditive(gameVoxelScene, bootstrapScene);
                // Made active so objects created from here on belong to the voxel scene rather
                // than the bootstrap scene.
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(gameVoxelScene));

                var networkManager = DachaNetworkManager.instance;

                if (mode == "host" || mode == "single")
                {
                    networkManager.StartHost();
                    // WorldSaver is looked up only after the host reports started; including
                    // inactive objects finds it even when its GameObject is disabled. A host gets
                    // the data and the provider, while a client calls Init without arguments.
                    await UniTask.WaitUntil(() => networkManager.isStarted);

                    var worldSaver = FindFirstObjectByType<WorldSaver>(FindObjectsInactive.Include);
                    worldSaver.Init(worldData, initialData, worldDataProvider);
                }
                else
                {
                    networkManager.StartClient();
                    await UniTask.WaitUntil(() => networkManager.isStarted);

                    var worldSaver = FindFirstObjectByType<WorldSaver>(FindObjectsInactive.Include);
                    worldSaver.Init();
                }
            }
        }
    }
}
