/*
 * Adds a Transform extension that finds a named child and returns its UI Text component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Extensions
{
    public static class TransformExtensions
    {
        public static Text FindTextComponent(this Transform transform, string name)
        {
            return transform.Find(name).GetComponent<Text>();
        }
    }
}
