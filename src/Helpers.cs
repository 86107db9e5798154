/*
 * Small helpers: lazily filling a component reference from an agent, a reverse dictionary lookup,
 * and reading or writing instance fields by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace alrilix.core
{
    public static class Helpers
    {
        public static void SetComponentIfNull<T>(this StateMachineAgent agent, ref T component) where T : Component
        {
            if (component == null)
            {
                component = agent.GetComponent<T>();
            }
        }

        /// <summary>
        /// Linear scan that returns the key of the first pair, in enumeration order, whose value
        /// equals val by the default comparer. If nothing matches, it returns default(T), which
        /// looks the same as a real default key.
        /// </summary>
        public static T KeyByValue<T, W>(this Dictionary<T, W> dict, W val)
        {
            T key = default;
            foreach (var pair in dict)
            {
                if (EqualityComparer<W>.Default.Equals(pair.Value, val))
                {
                    key = pair.Key;
                    break;
                }
            }
            return key;
        }

        /// <summary>
        /// Searches only non-public instance fields visible on the runtime type. Private fields
        /// declared on a base class are not found by this lookup.
        /// </summary>
        public static T GetPrivateField<T>(object obj, string name)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            FieldInfo field = obj.GetType().GetField(name, flags);
            return (T)field.GetValue(obj);
        }

        public static void SetPrivateField(object obj, string fieldName, object value)
        {
            Type type = obj.GetType();
            FieldInfo field = null;
            // Walks from the runtime type up through each base type, because GetField does not
            // return private fields declared on a base class. The walk stops at the first level
            // that has the field.
            for (Type t = type; field == null && t != null; t = t.BaseType)
                field = t.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

            if (field == null)
            {
                // The exception names the runtime type, not the base type where the search ended.
                throw new MissingFieldException(type.FullName, fieldName);
            }

            field.SetValue(obj, value);
        }
    }
}
