/*
 * Drives the local player's pointer interactions. Each frame it casts a ray from the mouse and
 * picks a use context (loot, trader or terrain) for what lies under it, and in a voxel world it
 * places or removes blocks on click. UseItem runs a timed hold-to-use action against the current
 * context, reports progress through OnItemUseTimerChanged, then sends the result to the terrain
 * over the network or applies it locally. ShowTip keeps one loot tip alive while the pointer stays
 * on the same loot. Init must run before Update.
 */
using System;
using TMPro;
using Unity.Mathematics;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using KinematicCharacterController.Examples;
using alrilix.input;
using alrilix.core;
using alrilix.economy;
using alrilix.ui;
using alrilix.graphics;
using Mirror;
using Newtonsoft.Json;

namespace alrilix.game
{
    public class FreeFly : NetworkBehaviour
    {
        [Header("Movement")]
        public float moveSpeed = 10f;
        public float climbSpeed = 8f;
        public float lookSpeed = 2f;
        public Transform uiAnchor;
        private Vector3 initialLocalUiAnchor;
        public bool invertY;
        [Header("Block Editing")]
        public float reach = 5f;
        public LayerMask blockLayer;
        public LayerMask terrainLayer;
        public LayerMask objectLayer;
        public VoxelWorld voxelWorld;
        public TerrainWorld terrainWorld;

        private float rotX = 0f;
        private float rotY = 0f;

        public float resource;
        public float cost;
        public TextMeshProUGUI resourceLabel;
        private float brushSize = 1f;

        private TerrainContext terrainContext;
        private LootContext lootContext;
        private NPCContext npcContext;
        private UseContext currentContext;

        private InteractMarkerView marker;
        private InteractMarkerView grid;

        private alrilix.input.InputSystem input;
        private bool isInteracting;
        private Vector3 digPoint;
        private bool isDelayed = false;

        private bool inUse = false;
        public event Action<float, float> OnItemUseTimerChanged;
        private bool tipShowing = false;

        private Vector3 pointer;
        private bool actionApplied;

        public void Init(ExamplePlayer player)
        {
            this.input = player.Input;
            this.input.Player.Interact.started += x => { this.isInteracting = true; };
            this.input.Player.Interact.canceled += x => { this.isInteracting = false; };

            // A voxel world takes priority: the terrain world is looked up only when no voxel
            // world is found.
            this.voxelWorld = FindFirstObjectByType<VoxelWorld>();
            if (voxelWorld == null)
            {
                this.terrainWorld = FindFirstObjectByType<TerrainWorld>();
            }

            marker = WorldCMS.Instance.InstantiateView<InteractMarkerView>(null, "df0ac2e1703c1d149b8b0a33a18d23f6");
            if (terrainWorld != null)
                marker.Init(this.terrainWorld.GetComponent<Terrain>(), Vector3.one * 0.5f, true);

            this.terrainContext = new TerrainContext() { amount = 1, brushSize = brushSize, terrain = this.terrainWorld, voxel = this.voxelWorld, freeFly = this };
            this.lootContext = new LootContext() { player = player };
            this.npcContext = new NPCContext() { };

            initialLocalUiAnchor = this.uiAnchor.transform.localPosition;
        }

        void Update()
        {
            if (!isLocalPlayer)
                return;

            ContextUpdate();
            HandleEdit();
        }

        void HandleLook()
        {
            float mouseX = Input.GetAxis("Mouse X") * lookSpeed;
            float mouseY = Input.GetAxis("Mouse Y") * lookSpeed;

            rotX += mouseX;
            rotY += invertY ? mouseY : -mouseY;
            // Pitch is clamped to straight up or down. Example: Mouse Y of 1.5 with lookSpeed 2
            // lowers rotY by 3 unless invertY is set.
            rotY = Mathf.Clamp(rotY, -90f, 90f);

            transform.rotation = Quaternion.Euler(rotY, rotX, 0f);
        }

        void HandleMove()
        {
            Vector3 inputDir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            Vector3 move = transform.TransformDirection(inputDir) * moveSpeed * Time.deltaTime;

            // Vertical climb
            if (Input.GetKey(KeyCode.Space))
                move += Vector3.up * climbSpeed * Time.deltaTime;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.C))
                move += Vector3.down * climbSpeed * Time.deltaTime;

            transform.position += move;
        }

        public async UniTask UseItem(Item item)
        {
            if (inUse)
                return;

            inUse = true;
            // Time and resource amount are read once, from the context that is current when the
            // use starts.
            ItemCost cost = item.GetCost(currentContext);
            float maxDuration = cost.time;
            float duration = 0;

            // Polled once per Update frame. Releasing Interact ends the wait as a cancel: inUse is
            // cleared and progress resets to 0. Otherwise elapsed time grows and is reported until
            // it reaches maxDuration. With cost.time 1.5 at 60 frames per second, that takes about
            // 90 frames.
            await UniTask.WaitUntil(() =>
            {
                if (!isInteracting)
                {
                    inUse = false;
                    OnItemUseTimerChanged?.Invoke(0, maxDuration);
                    return true;
                }
                duration += Time.deltaTime;
                OnItemUseTimerChanged?.Invoke(duration, maxDuration);
                if (duration < maxDuration)
                {
                    return false;
                }
                return true;
            }, PlayerLoopTiming.Update);

            OnItemUseTimerChanged?.Invoke(0, maxDuration);
            // inUse is false here only when the hold was released early, so no resources are added
            // and nothing is applied.
            if (!inUse) return;
            resource += cost.resources;

            item.OnComplite(currentContext);
            // On a terrain context the change goes out as a network command carrying the source
            // point, target point and item key. Every other context applies the item directly.
            if (isLocalPlayer && currentContext == terrainContext && terrainContext.terrain != null)
            {
                terrainContext.terrain.ModifyCmd(netIdentity, terrainContext.sourcePoint, terrainContext.targetPoint, item.Key);
            }
            else
            {
                item.Apply(currentContext);
            }

            // Waits for release or 300 ms, whichever comes first, so a new use cannot start
            // straight after a completed one.
            await UniTask.WhenAny(UniTask.WaitUntil(() => !isInteracting, PlayerLoopTiming.Update), UniTask.Delay(300, false, PlayerLoopTiming.Update));

            inUse = false;
        }

        private async UniTask ShowTip()
        {
            // ContextUpdate calls this every frame while loot is under the pointer, and this flag
            // keeps it to one running tip.
            if (tipShowing) return;
            tipShowing = true;
            Loot currentLoot = lootContext.loot;
            await UniTask.Delay(200, false, PlayerLoopTiming.Update);
            var showTask = UniTask.WaitUntil(() => lootContext.loot == null, PlayerLoopTiming.Update);
            var changedTask = UniTask.WaitUntil(() => lootContext.loot != currentLoot, PlayerLoopTiming.Update);
            var cancelTask = UniTask.WaitUntil(() => currentContext != lootContext, PlayerLoopTiming.Update);

            // After the 200 ms delay, no tip is made if any end condition is already met or the
            // loot is gone.
            if (cancelTask.Status != UniTaskStatus.Pending || showTask.Status != UniTaskStatus.Pending || changedTask.Status != UniTaskStatus.Pending || lootContext.loot == null)
            {
                tipShowing = false;
                return;
            }

            var tipView = UIFactory.Instance.CreateUIView<UIViewTip>("tip", lootContext.loot.transform, ColliderUtils.ExtremePointType.Top);
            tipView.Init(currentLoot.Item.GetSprite(), currentLoot.Item.Name);
            // The tip lasts until the loot is cleared, another loot replaces it, or the context
            // stops being the loot context. It is then destroyed if it still exists.
            await UniTask.WhenAny(showTask, changedTask, cancelTask);
            tipShowing = false;
            if (tipView != null && tipView.gameObject != null)
            {
                Destroy(tipView.gameObject);
            }

        }

        private void ContextUpdate()
        {
            var mouse = Mouse.current;
            var ray = Camera.main.ScreenPointToRay(mouse.position.ReadValue());
            // A hit within reach on objectLayer is checked in a fixed order: loot, then trader,
            // then terrain world, then voxel world. The first match sets the context and returns.
            if (Physics.Raycast(ray, out RaycastHit hit, reach, objectLayer))
            {
                marker.gameObject.SetActive(false);
                if (hit.collider.gameObject.TryGetComponent<Loot>(out var loot))
                {
                    this.currentContext = this.lootContext;
                    this.lootContext.loot = loot;

                    uiAnchor.position = hit.point;

                    ShowTip().Forget();
                    return;
                }
                if (hit.collider.gameObject.TryGetComponent<Trader>(out var trader))
                {
                    this.currentContext = this.npcContext;
                    this.npcContext.npc = trader;
                    return;
                }
                // In a terrain world any other object that is hit becomes a dig target. The hit
                // point is the target and this transform's position is the source. Only this
                // branch shows the marker again.
                if (terrainWorld != null)
                {
                    this.digPoint = hit.point;

                    this.uiAnchor.position = digPoint;
                    this.terrainContext.sourcePoint = this.transform.position;
                    this.terrainContext.targetPoint = digPoint;

                    this.currentContext = this.terrainContext;

                    marker.gameObject.SetActive(true);
                    marker.SetPos(digPoint);
                    return;
                }
                if (voxelWorld != null)
                {
                    this.digPoint = hit.point;

                    this.uiAnchor.position = digPoint;
                    this.terrainContext.sourcePoint = this.transform.position;
                    this.terrainContext.targetPoint = digPoint;
                    this.terrainContext.normal = hit.normal;

                    this.currentContext = this.terrainContext;
                    return;
                }
                // Reached only when the hit fits no context. The UI anchor returns to its stored
                // local position, while currentContext keeps its previous value.
                this.uiAnchor.transform.localPosition = this.initialLocalUiAnchor;
            }
            else
            {
                // A miss clears the context, which also ends any open loot tip through its cancel
                // condition.
                this.currentContext = null;
            }
        }
        void HandleEdit()
        {
            if (voxelWorld == null) 
                return;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit, reach, blockLayer))
            {
                // Moving the hit point half a block along the face normal selects a cell: inward
                // gives the block that was hit, outward gives its empty neighbour. Example: a
                // block size of 1 and a hit at x = 3.0 with normal (1,0,0) remove at x = 2.5 and
                // place at x = 3.5.
                if (Input.GetMouseButtonDown(0))
                {
                    // Remove block slightly inside
                    Vector3 hitPos = hit.point - Vector3.Scale(hit.normal, VoxelData.BlockSize) * 0.5f;
                    voxelWorld.EditBlock(hitPos, 0); // AIR
                }
                else if (Input.GetMouseButtonDown(1))
                {
                    // Add block slightly outside
                    Vector3 hitPos = hit.point + Vector3.Scale(hit.normal, VoxelData.BlockSize) * 0.5f;

                    voxelWorld.EditBlock(hitPos, 2); // GRASS
                }
            }
        }
        void OnDrawGizmos()
        {
            // Sphere at dig point
            Gizmos.color = new Color(1, 1, 1, 0.1f); // white with some transparency
            Gizmos.DrawSphere(digPoint, brushSize / 2);
        }
    }
}
