/*
 * Tooltip view whose Init sets the icon sprite and label text; it has no other behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace alrilix.ui
{
    public class UIViewTip : UIView
    {
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI label;

        public void Init(Sprite icon, string label)
        {
            this.icon.sprite = icon;
            this.label.text = label;
        }
    }
}
