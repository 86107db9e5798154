/*
 * Attaches a single category string to a class, readable through Category.
 */
using System;

namespace alrilix.core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CMSCategory : Attribute
    {
        public string Category { get; }

        public CMSCategory(string category)
        {
            this.Category = category;
        }
    }
}
