using alrilix.core;
using alrilix.economy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alrilix.ui
{
    /// <summary>
    /// Отображает одну ячейку в быстрой панели инвентаря, с иконкой предмета и его количеством.
    /// </summary>
    public class UIViewQuickCell : UIView
    {
        /// <summary>
        /// Текстовое поле для отображения горячей клавиши ячейки
        /// </summary>
        [SerializeField] private TextMeshProUGUI numLabel;

        /// <summary>
        /// Фоновое изображение ячейки, реагирующее на активацию
        /// </summary>
        [SerializeField] private Image cell;

        /// <summary>
        /// Иконка предмета, отображаемая в ячейке
        /// </summary>
        [SerializeField] private Image icon;
        private IInventoryItem inventoryItem;
        [SerializeField] private Color normal;
        [SerializeField] private Color active;

        /// <summary>
        /// Инициализирует ячейку: устанавливает номер и иконку предмета
        /// Подключается к событию OnCountChanged предмета
        /// </summary>
        public void Init(int num, IInventoryItem inventoryItem)
        {
            // Passing the item already shown returns here and leaves the label and icon unchanged.
            // Since the field starts null, this includes null on a new cell.
            if (this.inventoryItem == inventoryItem)
            {
                return;
            }

            // Slots are 0-based but the hotkey label is 1-based, so slot 0 shows "1".
            numLabel.text = (num + 1).ToString();
            // Unsubscribes from the previous item before switching, so it stops notifying this
            // cell.
            if (this.inventoryItem != null)
            {
                this.inventoryItem.OnCountChanged -= CountChangedHandler;
            }
            // A null item empties the cell: the sprite is cleared and the icon is hidden.
            if (inventoryItem == null)
            {
                this.inventoryItem = null;
                icon.sprite = null;
                icon.enabled = false;
                return;
            }

            icon.sprite = inventoryItem.GetSprite();
            icon.enabled = true;

            this.inventoryItem = inventoryItem;
            // Paired with the unsubscribe above and in OnDestroy, so the cell has at most one
            // subscription.
            this.inventoryItem.OnCountChanged += CountChangedHandler;
        }

        /// <summary>
        /// Обработчик изменения количества предметов (пустая заглушка)
        /// </summary>
        private void CountChangedHandler(int count)
        {
         
        }

        /// <summary>
        /// Активирует ячейку, меняя цвет фона на активный
        /// </summary>
        public void SetActive()
        {
            cell.color = active;
        }

        /// <summary>
        /// Устанавливает ячейку в нормальное состояние, меняя цвет фона на нормальный
        /// </summary>
        public void SetNormal()
        {
            cell.color = normal;
        }

        /// <summary>
        /// Unsubscribing keeps the item from calling back into a destroyed cell.
        /// </summary>
        private void OnDestroy()
        {
           if(inventoryItem == null)
           {
               return;
           }

           inventoryItem.OnCountChanged -= CountChangedHandler;
        }
    }
}
