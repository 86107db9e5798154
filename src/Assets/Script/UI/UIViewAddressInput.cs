/*
 * Address entry view that enables its apply button only while the text is an IPv4 address, an IPv4
 * address with a port, or a host name with optional http or https scheme and path. WaitForAddress
 * creates a new completion source, and the next apply click completes it with the field's text.
 * Clicks made while nothing is awaiting, or after a result was already set, are ignored.
 */
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alrilix.ui
{
    public class UIViewAddressInput : UIView
    {
        [SerializeField] private TMP_InputField addressField;
        [SerializeField] private Button applyButton;

        private UniTaskCompletionSource<string> selectionSource;
        Regex ipRegex = new Regex(@"^((25[0-5]|2[0-4]\d|[01]?\d\d?)\.){3}(25[0-5]|2[0-4]\d|[01]?\d\d?)$");
        Regex urlRegex = new Regex(
            @"^((http|https):\/\/)?([A-Za-z0-9\-]+\.)+[A-Za-z]{2,6}(\/[\w\-._~:\/?#[\]@!$&'()*+,;=%]*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled
        );

        public void Init()
        {
            // The text is read at click time, not captured when Init runs.
            applyButton.onClick.AddListener(() => OnApply(addressField.text));
            addressField.onValueChanged.AddListener(OnInput);
        }

        private void OnInput(string text)
        {
            // Validation runs on each edit; before the first edit the button keeps whatever
            // interactable state it already has.
            bool ok = ipRegex.IsMatch(text) ||
                      IsValidIPWithPort(text) ||
                      urlRegex.IsMatch(text);
            applyButton.interactable = ok;
        }

        private void OnApply(string mode)
        {
            if (selectionSource != null && !selectionSource.Task.Status.IsCompleted())
            {
                selectionSource.TrySetResult(mode);
            }
        }

        public async UniTask<string> WaitForAddress()
        {
            selectionSource = new UniTaskCompletionSource<string>();
            return await selectionSource.Task;
        }

        bool IsValidIPWithPort(string input)
        {
            var parts = input.Split(':');
            if (parts.Length != 2) return false;

            if (!ipRegex.IsMatch(parts[0])) return false;
            if (!int.TryParse(parts[1], out int port)) return false;

            return port > 0 && port <= 65535;
        }

        private void OnDestroy()
        {
            applyButton.onClick.RemoveAllListeners();
        }
    }
}
