// The example host's scene: what a Unity scene would hold for GroupCtrl, built in code, with blank
// placeholder art (sprites named for what they are). Program.cs and the tests use it.
using MqttLib;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Kiosk
{
    public readonly GameObject Canvas;
    public readonly GroupCtrl Ctrl;
    public readonly MqttHelper Mqtt;

    public Kiosk(string host, int port, string topic)
    {
        // Clears Roots, pending destroys, coroutines and the started set first; otherwise an
        // earlier Kiosk's objects would stay in Roots and Engine.Step would keep running their
        // behaviours.
        Engine.Reset();
        Canvas = new GameObject("Canvas");
        // GroupCtrl sits on its own active root outside the Canvas, so it never prints;
        // Engine.Step first calls its Start and Update, if any, after this constructor has set
        // every field.
        GroupCtrl g = Ctrl = new GameObject("GroupCtrl").AddComponent<GroupCtrl>();
        g.IsOnMod = true;
        // OneMod starts active and ThreeMod inactive, so the first screen shows only the single
        // view and Screen skips all three panels.
        g.OneMod_Obj = Node("OneMod", Canvas.transform);
        g.ThreeMod_Obj = Node("ThreeMod", Canvas.transform, false);
        Transform avPro = new GameObject("AVPro").transform;

        // Prefabs is an inactive root, so no template under it is active in hierarchy: Engine.Step
        // runs nothing on their components and FindGameObjectsWithTag skips the MediaPlayer
        // template. Each template node keeps activeSelf true, so an Instantiate copy comes out
        // active and goes live once parented under an active node.
        Transform prefabs = Node("Prefabs", null, false).transform;
        g.MovieGroup_Pre = Node("MovieGroup", prefabs);
        g.VideoImage_Pre = MovieImage<ScrollBar_Ctrl>(prefabs);
        g.VideoImage_Pre_One = MovieImage<ScrollBar_Ctrl_One>(prefabs);
        g.MediaPlayer_Pre = Node("MediaPlayer", prefabs);
        g.MediaPlayer_Pre.AddComponent<MediaPlayer>();
        g.MediaPlayer_Pre.tag = "AVPro Media";

        g.TxtColor_Click = new Color32(255, 200, 0, 255);
        g.TxtColor_Idel = new Color32(255, 255, 255, 255);
        // Art sprites have a name and no texture, so Screen prints them by name; Arts("Caption")
        // gives Caption0, Caption1 and Caption2.
        g.TextImage_Click = Art("ButtonClick");
        g.TextImage_Idel = Art("ButtonIdle");
        g.MovieImage_LeftImage = Arts("Caption");
        g.PlayerPageBGImage = Arts("PanelPage");
        g.PlayerPageBGImage_One = Arts("Page");
        g.VoiceOn = Art("VoiceOn");
        g.VoiceOff = Art("VoiceOff");
        // The button template has the idle sprite, a Button with no listener and a Text child in
        // the idle colour; an Instantiate copy also starts without listeners, since a copied
        // Button gets a fresh onClick.
        g.MainButton_Pre = Node("MainButton", prefabs);
        g.MainButton_Pre.AddComponent<Image>().sprite = g.TextImage_Idel;
        g.MainButton_Pre.AddComponent<Button>();
        Label("Text", g.MainButton_Pre.transform).color = g.TxtColor_Idel;

        // 單人模式
        Transform one = g.OneMod_Obj.transform;
        // The title background starts at 400 by 120; CtrlTitleBG later changes only its width.
        RectTransform titleOne = TitleBG(one);
        g.MainTitle_One = Label("Title", titleOne);
        g.MainButtonGroup_Trans = Node("Categories", one).transform;
        // One RectTransform serves as both MovieGroup_Pos and MainMovieGroup_Trans; the cast holds
        // because every transform here is a RectTransform.
        g.MovieGroup_Pos = (RectTransform)Node("Strip", one).transform;
        g.MainMovieGroup_Trans = g.MovieGroup_Pos;
        Button("Back", one, () => g.Back_Btn(0));
        Button("Next", one, () => g.Next_Btn(0));
        Button("ThreePanels", one, g.ChangeMod);
        // The play page starts inactive, so nothing below it prints until it is activated.
        g.PlayPage = Node("PlayPage", one, false);
        g.PlayPage.AddComponent<Image>();
        Transform page = g.PlayPage.transform;
        g.mainMovie = Node("Video", page).AddComponent<DisplayUGUI>();
        g.MovieTitle_One = Label("VideoTitle", page);
        // Play and SmallPlay both call PlayerMovie(0), and PauseArea and Pause both call
        // PauseMovie(0); PauseArea starts hidden.
        g.Play_Btn = Button("Play", page, () => g.PlayerMovie(0));
        g.Pause_Btn_Video = Button("PauseArea", page, () => g.PauseMovie(0));
        g.Pause_Btn_Video.SetActive(false);
        g.Pause_Btn = Button("Pause", page, () => g.PauseMovie(0));
        g.sPlay_Btn = Button("SmallPlay", page, () => g.PlayerMovie(0));
        // g.mainMovie is read at click time, not when the button is built.
        g.Voice_Btn = Button("Voice", page, () => g.NoVoice(g.mainMovie));
        g.Vioce_Btn_One = g.Voice_Btn.GetComponent<Image>();
        g.Vioce_Btn_One.sprite = g.VoiceOn;
        g.SliderBar_Obj = Node("SliderBar", page);
        g.movieBar_Ctrl_One = g.SliderBar_Obj.AddComponent<MoiveBar_Ctrl>();
        Button("Exit", page, () => g.Exit_Btn(0));
        // Both lists start empty; nothing in this constructor adds to them.
        g._MoviePos_One_Ctrl = new List<MoviePos_One_Ctrl>();
        g.MainButton_One = new List<GameObject>();

        // 三人模式
        Transform three = g.ThreeMod_Obj.transform;
        RectTransform titleThree = TitleBG(three);
        g.MainTitle_Three = Label("Title", titleThree);
        Button("OneScreen", three, g.ChangeMod_One);
        // The loop fills every per-panel array, indexed 0 to 2, except UDValue, which stays all
        // zero, and Movie_Rect, which stays all null.
        g.groupInfo = new GroupInfo[3];
        g.MovieGroup = new RectTransform[3];
        g.MainButtonGroup = new RectTransform[3];
        g._avproClass = new AVProClass[3];
        g.movieBar_Ctrl = new MoiveBar_Ctrl[3];
        g.AVProMediaGroup = new Transform[3];
        g.PauseVideo_Btn = new GameObject[3];
        g.UDValue = new int[3];
        g._scrollRest = new ScrollRect[3];
        g.SR_Snap = new ScrollRect_Snap[3];
        g.Vioce_Three = new Image[3];
        g.Movie_Rect = new RectTransform[3];
        // The loop adds one entry per panel to moviePos, movieVidoe and mainButtonGroup;
        // video_Class gets none here.
        g.moviePos = new List<MoviePos>();
        g.movieVidoe = new List<MovieVidoe_class>();
        g.mainButtonGroup = new List<MainButtonGroup>();
        g.video_Class = new List<Video_Class>();
        for (int n = 0; n < 3; n++)
        {
            // Each pass gets a fresh copy: capturing the shared for variable n instead would make
            // every Play, Pause and Exit in all three panels see 3 after the loop.
            int panelNum = n;
            Transform panel = Node("Panel" + n, three).transform;
            g.MainButtonGroup[n] = (RectTransform)Node("Categories", panel).transform;
            GameObject scroll = Node("Scroll", panel);
            g._scrollRest[n] = scroll.AddComponent<ScrollRect>();
            g.SR_Snap[n] = scroll.AddComponent<ScrollRect_Snap>();
            g.MovieGroup[n] = (RectTransform)Node("Column", scroll.transform).transform;
            GameObject playPage = Node("PlayPage", panel, false);
            playPage.AddComponent<Image>();
            Transform p = playPage.transform;
            GroupInfo info = g.groupInfo[n] = new GroupInfo { PlayPage = playPage };
            info.mainPlayer = Node("Video", p).AddComponent<DisplayUGUI>();
            info.PlayMovieName = Label("VideoTitle", p);
            // Play runs PlayerMovie before PlayerMovie_CtrlPauseBtn, and pause runs PauseMovie
            // before PauseVideo_BtnEvent; each pair is shared by two buttons.
            Action play = () => { g.PlayerMovie(panelNum); g.PlayerMovie_CtrlPauseBtn(panelNum); };
            Action pause = () => { g.PauseMovie(panelNum); g.PauseVideo_BtnEvent(panelNum); };
            info.Player_Btn = Button("Play", p, play);
            g.PauseVideo_Btn[n] = Button("PauseArea", p, pause);
            g.PauseVideo_Btn[n].SetActive(false);
            info.Pause_Btn = Button("Pause", p, pause);
            info.sPlayer_Btn = Button("SmallPlay", p, play);
            // info is this pass's own GroupInfo, so each Voice button reads its own panel's
            // mainPlayer when clicked.
            info.Voice_Btn = Button("Voice", p, () => g.NoVoice(info.mainPlayer));
            g.Vioce_Three[n] = info.Voice_Btn.GetComponent<Image>();
            g.Vioce_Three[n].sprite = g.VoiceOn;
            info.SilderBar_Obj = Node("SliderBar", p);
            g.movieBar_Ctrl[n] = info.SilderBar_Obj.AddComponent<MoiveBar_Ctrl>();
            Button("Exit", p, () => g.Exit_Btn(panelNum));
            // The media groups, AVProMediaGroup0 to AVProMediaGroup2, hang under the AVPro root
            // outside the Canvas, so players placed there never print.
            g.AVProMediaGroup[n] = Node("AVProMediaGroup" + n, avPro).transform;
            g._avproClass[n] = new AVProClass();
            g.moviePos.Add(new MoviePos());
            g.movieVidoe.Add(new MovieVidoe_class());
            g.mainButtonGroup.Add(new MainButtonGroup());
        }

        // Loading starts active directly under the Canvas, so it prints as Loading "Loading" until
        // hidden.
        g.Loading_Obj = Label("Loading", Canvas.transform).gameObject;
        g.Loading_Obj.GetComponent<Text>().text = "Loading";
        // The title arrays pair by index, 0 for the single view and 1 for the panels, as
        // CtrlTitleBG requires.
        M_MainTitle_Ctrl titles = new GameObject("M_MainTitle_Ctrl").AddComponent<M_MainTitle_Ctrl>();
        titles.MainTitle = new[] { g.MainTitle_One, g.MainTitle_Three };
        titles.TitleBG = new[] { titleOne, titleThree };
        EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        // MqttHelper's Start reads host, port and topic, and it first runs at Engine.Step, so
        // these assignments are in place before it.
        Mqtt = new GameObject("MqttHelper").AddComponent<MqttHelper>();
        Mqtt.host = host;
        Mqtt.port = port;
        Mqtt.topic = topic;
    }

    /// <summary>A click as Unity's EventSystem passes it on: the button becomes the selected object.</summary>
    public static void Click(GameObject button)
    {
        // The button is selected before the listeners run, so a listener reading
        // currentSelectedGameObject sees it; an object without a Button throws here.
        EventSystem.current.currentSelectedGameObject = button;
        button.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>The object at a path of names below the Canvas, such as "OneMod/PlayPage/Play".</summary>
    public GameObject Find(string path)
    {
        // A path starts below the Canvas and matches names exactly; among same-named siblings the
        // first wins, inactive ones included, and a missing name throws InvalidOperationException
        // from First.
        Transform node = Canvas.transform;
        foreach (string name in path.Split('/'))
        {
            node = Enumerable.Range(0, node.childCount).Select(node.GetChild).First(child => child.name == name);
        }
        return node.gameObject;
    }

    /// <summary>Prints each active object under the Canvas and returns the buttons in their [n] order.</summary>
    public List<GameObject> Screen(TextWriter output)
    {
        // The list fills in print order, so buttons[n] is the object printed with [n].
        List<GameObject> buttons = new List<GameObject>();
        Print(Canvas.transform, 0, buttons, output);
        return buttons;
    }

    /// <summary>
    /// Depth first, parent before children; an inactive object returns before recursing, so its
    /// whole subtree is left out.
    /// </summary>
    static void Print(Transform node, int depth, List<GameObject> buttons, TextWriter output)
    {
        GameObject obj = node.gameObject;
        if (!obj.activeSelf) return;
        // Two spaces per level: Canvas has none, OneMod two, OneMod/TitleBG four.
        string line = new string(' ', 2 * depth);
        if (obj.GetComponent<Button>() != null)
        {
            // Taking the count before adding numbers buttons from [0].
            line += "[" + buttons.Count + "] ";
            buttons.Add(obj);
        }
        line += obj.name;
        Text text = obj.GetComponent<Text>();
        if (text != null) line += " \"" + text.text + "\"";
        Sprite sprite = obj.GetComponent<Image>()?.sprite;
        // An unnamed sprite, such as one from Sprite.Create, prints its texture size instead, e.g.
        // 640x360.
        if (sprite != null) line += " " + (sprite.name != "" ? sprite.name : sprite.texture.width + "x" + sprite.texture.height);
        RectTransform rect = (RectTransform)node;
        // Zero position and size are left out, so a title background prints as "TitleBG size (400,
        // 120)".
        if (!rect.anchoredPosition.Equals(Vector2.zero)) line += " at " + rect.anchoredPosition;
        if (!rect.sizeDelta.Equals(Vector2.zero)) line += " size " + rect.sizeDelta;
        MediaPlayer player = obj.GetComponent<DisplayUGUI>()?._mediaPlayer;
        // A paused player at full volume ends in " paused volume 1".
        if (player != null) line += " " + player.m_VideoPath + (player.IsPlaying() ? " playing" : " paused") + " volume " + player.GetVolume();
        output.WriteLine(line);
        for (int i = 0; i < node.childCount; i++)
        {
            Print(node.GetChild(i), depth + 1, buttons, output);
        }
    }

    /// <summary>
    /// The GameObject constructor has already added the object to Engine.Roots; SetParent detaches
    /// it there first, so it ends under the parent, or once in Roots when parent is null, never
    /// both.
    /// </summary>
    static GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent);
        node.SetActive(active);
        return node;
    }

    static Text Label(string name, Transform parent) => Node(name, parent).AddComponent<Text>();

    static GameObject Button(string name, Transform parent, Action onClick)
    {
        GameObject button = Node(name, parent);
        button.AddComponent<Image>();
        button.AddComponent<Button>().onClick.AddListener(onClick);
        return button;
    }

    static RectTransform TitleBG(Transform parent)
    {
        RectTransform background = (RectTransform)Node("TitleBG", parent).transform;
        background.sizeDelta = new Vector2(400, 120);
        return background;
    }

    /// <summary>
    /// The new() constraint mirrors AddComponent's; the caption's labels are added Line2 then
    /// Line1, so Line2 prints first.
    /// </summary>
    static GameObject MovieImage<T>(Transform parent) where T : Component, new()
    {
        GameObject image = Node("MovieImage", parent);
        image.AddComponent<ImageInfo>();
        image.AddComponent<T>();
        GameObject thumbnail = Node("Thumbnail", image.transform);
        thumbnail.AddComponent<Image>();
        thumbnail.AddComponent<Button>();
        GameObject caption = Node("Caption", image.transform);
        caption.AddComponent<Image>();
        Label("Line2", caption.transform);
        Label("Line1", caption.transform);
        return image;
    }

    static Sprite Art(string name) => new Sprite { name = name };
    static Sprite[] Arts(string name) => new[] { Art(name + "0"), Art(name + "1"), Art(name + "2") };
}
