/*
 * Extends SimpleLight with a public range field that defaults to 10.
 */
using UnityEngine;

namespace rpg
{
    public class SimpleLightRanged : SimpleLight
    {
        public float _Range = 10.0f;
    }
}
