/*
 * A data-only component holding one RectTransform, MovieGroup.
 */
using UnityEngine;

public class ScrollBar_Ctrl_One : MonoBehaviour
{
    public RectTransform MovieGroup;
}
