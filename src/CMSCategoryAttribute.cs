/*
 * Attribute that tags a class, and its subclasses through inheritance, with one category name, at
 * most once per class.
 */
using System;
using UnityEngine;

namespace alrilix.core
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class CMSCategoryAttribute : Attribute
    {
        public string Name { get; }

        public CMSCategoryAttribute(string name)
        {
            Name = name;
        }
    }
}
