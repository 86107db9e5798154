/*
 * Wraps a dialogue choice button: sets its label, relays a click through the assignable OnClick
 * callback, and Terminate clears that callback and destroys the button's GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alrilix.ui
{
    public class DialogueOptionButton : MonoBehaviour
    {
        public Button GetButton => GetComponent<Button>();
        public void SetText(string text)
        {
            GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        private TMP_Text TextView => GetComponentInChildren<TMP_Text>();
        public string Text
        {
            // Reads as empty, and ignores writes, when no TMP_Text child exists; the component is
            // looked up on every access.
            get => TextView != null ? TextView.text : string.Empty;
            set
            {
                if (TextView != null)
                {
                    TextView.text = value;
                }
            }
        }
        public System.Action OnClick { get; internal set; }
        public void OnClicked()
        {
            OnClick?.Invoke();
        }

        public void Terminate()
        {
            OnClick = null;
            Destroy(this.gameObject);
        }
    }
}
