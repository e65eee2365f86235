/*
 * Serializable holders for the panels and the catalogue: GroupInfo keeps one panel's play-page
 * objects, the one-list classes give per-panel nested lists, and DataInfo, JsonInfo and
 * Movie_Class shape a titled list of categories holding movies. Every list field starts as an
 * empty list, so a fresh instance, or one deserialized from JSON that omits the field, never holds
 * a null list.
 */
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 三人模式每一區的播放頁物件
/// </summary>
[Serializable]
public class GroupInfo
{
    public DisplayUGUI mainPlayer;
    public GameObject PlayPage;
    public Text PlayMovieName;
    public GameObject Pause_Btn;
    public GameObject Player_Btn;
    public GameObject sPlayer_Btn;
    public GameObject Voice_Btn;
    public GameObject SilderBar_Obj;
}

[Serializable]
public class MoviePos
{
    public List<RectTransform> Group_pos = new List<RectTransform>();
}

[Serializable]
public class MovieVidoe_class
{
    public List<MovieVidoe> MovieVidoe = new List<MovieVidoe>();
}

[Serializable]
public class MovieVidoe
{
    public List<RectTransform> MovieVidoe_Rect = new List<RectTransform>();
}

[Serializable]
public class AVProClass
{
    public List<AvProGroup> avproGroup = new List<AvProGroup>();
}

[Serializable]
public class AvProGroup
{
    public List<MediaPlayer> _media = new List<MediaPlayer>();
}

[Serializable]
public class MainButtonGroup
{
    public List<GameObject> _button = new List<GameObject>();
}

[Serializable]
public class Video_Class
{
    public List<GameObject> _Video = new List<GameObject>();
}

[Serializable]
public class MoviePos_One_Ctrl
{
    public RectTransform MainButton_One;
    public List<RectTransform> Video_One = new List<RectTransform>();
}

[Serializable]
public class DataInfo
{
    /// <summary>
    /// J_Info has no initializer, so unlike the lists it stays null when absent.
    /// </summary>
    public JsonInfo[] J_Info;
    public string Title;
}

[Serializable]
public class JsonInfo
{
    public string Main;
    public List<Movie_Class> M_Class = new List<Movie_Class>();
}

[Serializable]
public class Movie_Class
{
    public string title;
    public string ImagePath;
    public string urlPath;
}

[Serializable]
public class PlayerAvPro
{
}
