/*
 * Field attribute carrying a category string; as a Unity PropertyAttribute it can be picked up by
 * a property drawer.
 */
using UnityEngine;

namespace alrilix.core
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class CMSKeyAttribute : PropertyAttribute
    {
        public readonly string Category;

        public CMSKeyAttribute(string category)
        {
            Category = category;
        }
    }
}
