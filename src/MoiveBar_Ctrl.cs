using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// 播放列: PlayingPlayer 是目前播放的影片
/// </summary>
public class MoiveBar_Ctrl : MonoBehaviour
{
    public MediaPlayer PlayingPlayer;
}
