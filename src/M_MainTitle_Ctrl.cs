/*
 * Widens each title background to its text's preferred width plus Margin and keeps the height: 300
 * wide text gives 400. MainTitle and TitleBG pair by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class M_MainTitle_Ctrl : MonoBehaviour
{
    public static M_MainTitle_Ctrl instance;
    // 單人與三人模式的標題, 和各自的背景
    public Text[] MainTitle;
    public RectTransform[] TitleBG;
    public float Margin = 100;
    void Start()
    {
        instance = this;
    }

    /// <summary>
    /// 背景寬度配合標題文字, 高度不變
    /// </summary>
    public void CtrlTitleBG()
    {
        for (int i = 0; i < MainTitle.Length; i++)
        {
            TitleBG[i].sizeDelta = new Vector2(MainTitle[i].preferredWidth + Margin, TitleBG[i].sizeDelta.y);
        }
    }
}
