/*
 * Defines TextIndicationType, an enum with the options Value and Sectors.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.ProgressBars.Scripts
{
    public enum TextIndicationType { Value, Sectors }
}
