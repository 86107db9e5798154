/*
 * Exposes an OnClick event that Click raises; with no subscribers, nothing happens.
 */
using System;

namespace alrilix.ui
{
    public class UIViewButton : UIView
    {
        public event Action OnClick;

        public void Click()
        {
            OnClick?.Invoke();
        }
    }
}
