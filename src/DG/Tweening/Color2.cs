/*
 * Pairs two Unity colors so they can be added, subtracted and scaled together, with each operator
 * acting on ca and cb separately.
 */
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A simple 2-set of colors.
    /// </summary>
    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb)
        {
            this.ca = ca;
            this.cb = cb;
        }
        public static Color2 operator +(Color2 c1, Color2 c2)
        {
            return new Color2(c1.ca + c2.ca, c1.cb + c2.cb);
        }
        public static Color2 operator -(Color2 c1, Color2 c2)
        {
            return new Color2(c1.ca - c2.ca, c1.cb - c2.cb);
        }
        /// <summary>
        /// Scales both colors, alpha included, by the same factor.
        /// </summary>
        public static Color2 operator *(Color2 c1, float f)
        {
            return new Color2(c1.ca * f, c1.cb * f);
        }
    }
}
