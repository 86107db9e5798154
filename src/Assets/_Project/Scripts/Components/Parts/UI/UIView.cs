/*
 * Abstract MonoBehaviour base for UI views, exposing a read-only Inspector-set key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alrilix.ui
{
    public abstract class UIView : MonoBehaviour
    {
        [SerializeField] private string key;
        public string Key => key;
    }
}
