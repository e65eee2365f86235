/*
 * Snap limits and a thumbnail list; CreateObj keeps the given list itself rather than a copy, so
 * later changes to it show in Objs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollRect_Snap : MonoBehaviour
{
    public RectTransform panel;
    public float Y_up_limint;
    public float Y_down_limint;
    public bool IsThree;
    public List<Transform> Objs = new List<Transform>();

    /// <summary>
    /// 換上目前分類的縮圖
    /// </summary>
    public void CreateObj(List<Transform> objs)
    {
        Objs = objs;
    }
}
