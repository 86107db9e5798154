using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController.Examples;
using alrilix.core;
using alrilix.economy;
using UnityEngine;

namespace alrilix.ui
{
    /// <summary>
    /// Панель быстрого доступа, отображающая ячейки предметов и слежение за инвентарём игрока.
    /// </summary>
    public class UIViewQuickPanel : UIView
    {
        [SerializeField] private GameObject layoutGroup;

        private ExamplePlayer player;

        /// <summary>
        /// Контейнер инвентаря, используемый для отображения слотов.
        /// </summary>
        private Inventory inventory;
        
        /// <summary>
        /// Кэширование созданных ячеек для последующего использования.
        /// </summary>
        private Dictionary<int, UIViewQuickCell> cells = new Dictionary<int, UIViewQuickCell>();
        
        /// <summary>
        /// Инициализирует панель: создаёт ячейки, подписывается на события изменения инвентаря.
        /// </summary>
        public void Init(ExamplePlayer player)
        {
            this.player = player;
            inventory = player.Inventory;
            
            // Читаем один раз
            var items = inventory.slots
                .Select(s => s.item)
                .ToList();

            // Always exactly 9 cells. Slots beyond the ninth are not shown, and missing slots show
            // as empty cells.
            for (int i = 0; i < 9; i++)
            {
                // Requires UIFactory.Instance to be initialized and the "quick-cell" prefab to
                // carry UIViewQuickCell.
                cells[i] = UIFactory.Instance.CreateUIView<UIViewQuickCell>("quick-cell");
                cells[i].transform.SetParent(layoutGroup.transform);
                cells[i].Init(i, i < items.Count ? items[i] : null);
            }
            
            

            // Subscribing happens after the cells exist, so handlers never index a missing cell.
            inventory.OnCurrentItemChanged += CurrentItemChangedHandler;
            inventory.OnInventoryChanged += InventoryChangedHandler;
            // previous = -1 means there is no earlier slot. This only highlights the starting
            // slot.
            CurrentItemChangedHandler(inventory.CurrentItemIndex, -1);
        }

        private void InventoryChangedHandler()
        {
            // Rebuilds all 9 cells on any change. Cells whose item is unchanged return early
            // inside Init.
            var items = inventory.slots
                .Select(s => s.item)
                .ToList();
            for (int i = 0; i < 9; i++)
            {
                cells[i].Init(i, i < items.Count ? items[i] : null);
            }
        }

        /// <summary>
        /// Обработчик изменения состояния игрока; обновляет ячейки панели
        /// </summary>
        private void StateChangedHandler(int id, WorldObjectData data)
        {
            if (data.inventoryData != null)
            {
                var items = data.inventoryData.Convert().Keys.ToList();

                for (int i = 0; i < 9; i++)
                {
                    cells[i].Init(i, i < items.Count ? items[i] : null);
                }
            }
        }

        /// <summary>
        /// Обработчик изменения текущего активного слота.
        /// Деактивирует старый и активирует новый слот в UI.
        /// </summary>
        private void CurrentItemChangedHandler(int current, int previous)
        {
            // A negative index means no slot. Any index must be below 9, or the dictionary lookup
            // throws.
            if (previous >= 0)
            {
                cells[previous].SetNormal();
            }

            if (current >= 0)
            {
                cells[current].SetActive();
            }
        }

        private void OnDestroy()
        {
            if (player != null)
            {
                player.OnStateChanged -= StateChangedHandler;
            }

            // Unsubscribing keeps the inventory from calling back into a destroyed panel.
            if (inventory != null)
            {
                inventory.OnCurrentItemChanged -= CurrentItemChangedHandler;
                inventory.OnInventoryChanged -= InventoryChangedHandler;
            }
        }
    }
}
