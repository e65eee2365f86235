using UnityEngine;

/// <summary>
/// 縮圖的索引: i 影片, m 分類, s 背景圖
/// </summary>
public class ImageInfo : MonoBehaviour
{
    public int i;
    public int m;
    public int s;
}
