/*
 * Shows a cooldown bar whose panel width follows a FreeFly item-use timer through its
 * OnItemUseTimerChanged event, and unsubscribes on destroy.
 */
using alrilix.core;
using alrilix.game;
using UnityEngine;

namespace alrilix.ui
{
    public class UIViewCooldown : UIView
    {
        [SerializeField] private RectTransform panel;

        [SerializeField] private Vector2 minSize = new Vector2(0, 25);
        [SerializeField] private Vector2 maxSize = new Vector2(200, 25);

        private FreeFly free;

        public void Init(FreeFly freeFly)
        {
            free = freeFly;
            free.OnItemUseTimerChanged += ItemUseTimerChangedHandler;


            // Starts at zero size, below minSize, so the bar stays hidden until the first timer
            // event.
            Vector2 size = Vector2.zero;
            panel.sizeDelta = size;
        }

        private void ItemUseTimerChangedHandler(float duration, float maxDuration)
        {
            // With duration 1.5 and maxDuration 3 this gives 0.5, which lerps the default sizes to
            // a 100×25 panel.
            float normalized = Mathf.Clamp01(duration / maxDuration);
            Vector2 newSize = Vector2.Lerp(minSize, maxSize, normalized);

            panel.sizeDelta = newSize;
        }

        private void OnDestroy()
        {
            if (free == null)
            {
                return;
            }

            free.OnItemUseTimerChanged -= ItemUseTimerChangedHandler;
        }
    }
}
