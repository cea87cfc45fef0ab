// Stand-in for Unity.Linq (LINQ to GameObject, an outside library that no registry serves): the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Linq
{
    public static class GameObjectExtensions
    {
        // Every object below the origin, active or not, depth first.
        public static IEnumerable<GameObject> Descendants(this GameObject origin)
        {
            foreach (Transform child in origin.transform)
            {
                yield return child.gameObject;
                foreach (GameObject below in child.gameObject.Descendants())
                {
                    yield return below;
                }
            }
        }

        public static IEnumerable<T> OfComponent<T>(this IEnumerable<GameObject> source) where T : Component
        {
            return source.Select(g => g.GetComponent<T>()).Where(c => c != null);
        }

        /// <summary>
        /// This stub takes no options, while the library's Destroy also takes useDestroyImmediate
        /// and detachParent, both false by default.
        /// </summary>
        public static void Destroy(this IEnumerable<GameObject> source)
        {
            foreach (GameObject g in source.ToList())
            {
                UnityEngine.Object.Destroy(g);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
