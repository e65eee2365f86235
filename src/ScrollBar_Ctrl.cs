/*
 * A data-only component holding a group number and two RectTransforms.
 */
using UnityEngine;

public class ScrollBar_Ctrl : MonoBehaviour
{
    public int groupNum;
    public RectTransform OutSide_Trans;
    public RectTransform SetTrans;
}
