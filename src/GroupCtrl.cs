/*
 * Builds and runs a video browser with two layouts: a single-screen horizontal carousel, used
 * while IsOnMod is true, and three side-by-side vertical panels. Startinitialization runs
 * initialization, which first removes any earlier UI through DestroyAll. It then copies the
 * category and media lists from MqttHelper.instance into D_Info and hands off to LoadInfo.
 * LoadInfo instantiates category buttons and thumbnail cards, downloading each thumbnail, and
 * opens one MediaPlayer per video for each of the three panels. JsonLoading blocks a second load
 * and any mode switch until LoadInfo finishes. After that, the button handlers switch categories,
 * open the play page for a clicked card, move the carousel and control playback, each branching on
 * IsOnMod.
 */
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.IO;
using MqttLib;
using UnityEngine.EventSystems;

/// <summary>
/// Controller for both layouts. The three-panel collections (MovieGroup, MainButtonGroup, moviePos,
/// movieVidoe, _avproClass, SR_Snap, _scrollRest, groupInfo and others) are indexed by panel number
/// 0 to 2, so each must already hold at least three entries.
/// </summary>
public class GroupCtrl : MonoBehaviour
{
    /// <summary>
    /// Static handle assigned in Start; it is null until Start has run.
    /// </summary>
    public static GroupCtrl instance;
    /// <summary>
    /// Every button handler branches on this. Within this class, only ChangeMod and ChangeMod_One
    /// set it.
    /// </summary>
    public bool IsOnMod;
    [Header("共用物件")]
    public GameObject OneMod_Obj;
    public GameObject ThreeMod_Obj;
    public GameObject MediaPlayer_Pre;
    public GameObject UguiVideo_Pre;
    public GameObject VideoImage_Pre;
    public GameObject VideoImage_Pre_One;
    public GameObject MainButton_Pre;
    public GameObject MovieGroup_Pre;
    public GameObject Loading_Obj;
    public Font MainButton_Font;
    public Color32 TxtColor_Click;
    public Color32 TxtColor_Idel;
    public Sprite TextImage_Click;
    public Sprite TextImage_Idel;
    /// <summary>
    /// Indexed by the card counter s, which cycles 0, 1, 2, so at least three sprites are needed.
    /// </summary>
    public Sprite[] MovieImage_LeftImage;
    /// <summary>
    /// Play-page backgrounds for the panels, picked by the clicked card's s value (0 to 2);
    /// PlayerPageBGImage_One serves the carousel the same way.
    /// </summary>
    public Sprite[] PlayerPageBGImage;
    public Sprite[] PlayerPageBGImage_One;
    /// <summary>
    /// Set at the start of initialization and cleared only at the end of LoadInfo. While it is
    /// true, new loads are ignored and ChangeMod and ChangeMod_One do nothing.
    /// </summary>
    public bool JsonLoading;
    public Sprite VoiceOn;
    public Sprite VoiceOff;
    [Header("單人模式")]
    public DisplayUGUI mainMovie;
    public GameObject PlayPage;
    public GameObject Play_Btn;
    public GameObject Pause_Btn;
    public GameObject sPlay_Btn;
    public GameObject Voice_Btn;
    public GameObject SliderBar_Obj;
    public RectTransform MovieGroup_Pos;
    /// <summary>
    /// One entry per category: the carousel group for that category and the card RectTransforms
    /// that Next_Btn and Back_Btn move.
    /// </summary>
    public List<MoviePos_One_Ctrl> _MoviePos_One_Ctrl;
    public Transform MainButtonGroup_Trans;
    public Transform MainMovieGroup_Trans;
    public MoiveBar_Ctrl movieBar_Ctrl_One;
    public List<GameObject> MainButton_One;
    public Text MovieTitle_One;
    public Text MainTitle_One;
    /// <summary>
    /// Category shown in the carousel; Next_Btn and Back_Btn move the cards of this entry of
    /// _MoviePos_One_Ctrl.
    /// </summary>
    public int GroupNum_One;
    /// <summary>
    /// Wrap bound for carousel cards, (card count - 2) * 910, recomputed by OneModCheck.
    /// </summary>
    public int MaxGroupVideo;
    public Image Vioce_Btn_One;
    [Header("三人模式")]
    public GroupInfo[] groupInfo;
    public RectTransform[] MovieGroup;
    public RectTransform[] MainButtonGroup;
    public List<MoviePos> moviePos;
    public List<MovieVidoe_class> movieVidoe;
    public PlayerAvPro[] AvPro_Pos;
    public DataInfo D_Info;
    public AVProClass[] _avproClass;
    public MoiveBar_Ctrl[] movieBar_Ctrl;
    public Transform[] AVProMediaGroup;
    public Transform[] Images_Trans;
    public List<MainButtonGroup> mainButtonGroup;
    public GameObject[] PauseVideo_Btn;
    /// <summary>
    /// Video count of the category selected in each panel, written by LoadInfo and MainButtonEvent.
    /// </summary>
    public int[] UDValue;
    public ScrollRect[] _scrollRest;
    public List<Video_Class> video_Class;
    public RectTransform[] _gg;
    public ScrollRect_Snap[] SR_Snap;
    public Image[] Vioce_Three;
    public Text MainTitle_Three;
    /// <summary>
    /// Video count of the category shown in the carousel; it decides which movement rule Next_Btn
    /// and Back_Btn apply.
    /// </summary>
    public int maxValue;
    /// <summary>
    /// Category group currently bound to each panel's scroll view.
    /// </summary>
    public RectTransform[] Movie_Rect;
    public int[] NowVideoNum_Three;
    public GameObject Pause_Btn_Video;
    void Start()
    {
        // The loading overlay is shown from the first frame and stays up until LoadInfo finishes.
        Loading_Obj.SetActive(true);
        instance = this;
    }

    public void Startinitialization()
    {
        // Calls made while a load is running are dropped by the JsonLoading check in
        // initialization.
        StartCoroutine(initialization());
    }

    /// <summary>
    /// 初始化 VidoeName、ImageName、VideoURL、VideoImageURL 等資訊
    /// </summary>
    /// <returns></returns>
    IEnumerator initialization()
    {
        // Only one load may run at a time; the flag stays true through LoadInfo.
        if(!JsonLoading)
        {
            JsonLoading = true;
            // Removes the UI of a previous load; on the first load its loops find empty lists. The
            // wait lets Unity's deferred Destroy calls complete before new objects are built.
            DestroyAll();
            yield return new WaitForEndOfFrame();
            int mediaCount = 0;
            // MqttHelper.instance.list must already be filled. Each entry of Datas becomes a
            // category with its own medias list.
            MqttHelper mqtt = MqttHelper.instance;
            D_Info = new DataInfo();
            D_Info.J_Info = new JsonInfo[mqtt.list.Datas.Count];
            // Gives each of the three panels one AvProGroup per category, so avproGroup[j] later
            // holds the players of category j.
            for(int i = 0;i < 3;i++)
            {
                for (int j = 0; j < mqtt.list.Datas.Count; j++)
                {
                    _avproClass[i].avproGroup.Add(new AvProGroup());
                }
            }
            yield return new WaitForSeconds(0.1f);
            for(int l = 0; l < mqtt.list.Datas.Count; l++)
            {
                // The array was just allocated, so every entry starts null and is created here.
                if(D_Info.J_Info[l] == null)
                {
                    D_Info.J_Info[l] = new JsonInfo();
                }
                // Media are copied in order, so index k here is also the card and player index
                // used by LoadInfo and ClickMovie.
                mediaCount = mqtt.list.Datas[l].medias.Count;
                D_Info.J_Info[l].Main = mqtt.list.Datas[l].Main; 
                for (int k = 0; k < mediaCount; k++)
                {
                    D_Info.J_Info[l].M_Class.Add(new Movie_Class());
                    D_Info.J_Info[l].M_Class[k].title = mqtt.list.Datas[l].medias[k].title;
                    D_Info.J_Info[l].M_Class[k].ImagePath = mqtt.list.Datas[l].medias[k].thumbnail;
                    D_Info.J_Info[l].M_Class[k].urlPath = mqtt.list.Datas[l].medias[k].url;
                }
            }
            D_Info.Title = mqtt.list.Title;
            // Hands off to LoadInfo after a one-second pause; JsonLoading stays set until LoadInfo
            // clears it.
            yield return new WaitForSeconds(1);
            StartCoroutine(LoadInfo());
        }
    }
    /// <summary>
    /// 載入D_Info內的Json清單資訊。
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadInfo()
    {
        // Builds the carousel first and then the three panels. It waits on every thumbnail
        // download, so the loading time grows with the number of videos.
        MainTitle_One.text =  D_Info.Title;
        MainTitle_Three.text = D_Info.Title;
        for(int l = 0; l < D_Info.J_Info.Length; l++)
        {
            _MoviePos_One_Ctrl.Add(new MoviePos_One_Ctrl());
            // Cards of each category start at x = -910 and step 910 to the right. A category with
            // 4 videos places them at -910, 0, 910 and 1820.
            int x = -910;
            GameObject button = Instantiate(MainButton_Pre, MainButtonGroup_Trans);
            GameObject movieGroup_One = Instantiate(MovieGroup_Pre, MainMovieGroup_Trans);
            movieGroup_One.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            MainButton_One.Add(button);
            button.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(195, 60);
            // Re-highlights the first button on every pass, which leaves category 0 shown as
            // selected.
            MainButton_One[0].GetComponent<Image>().sprite = TextImage_Click;
            MainButton_One[0].GetComponentInChildren<Text>().color = TxtColor_Click;
            button.GetComponentInChildren<Text>().text = D_Info.J_Info[l].Main;
            _MoviePos_One_Ctrl[l].MainButton_One = movieGroup_One.GetComponent<RectTransform>();
            movieGroup_One.SetActive(false);
            // Copies the loop variable so that each listener keeps its own category index.
            // Carousel buttons pass that index as both Num and category, with lastIndex 0.
            int _m = l;
            button.GetComponent<Button>().onClick.AddListener(() => { MainButtonEvent(_m, _m,0); });
            Text mainButtonText = button.GetComponentInChildren<Text>();
            mainButtonText.text = D_Info.J_Info[l].Main;
            mainButtonText.fontSize = 48;

            // s cycles 0, 1, 2, 0, so 5 cards get 0, 1, 2, 0, 1. It picks the left sprite here
            // and, through ImageInfo.s, the play-page background in ClickMovie.
            int s = 0;
            for (int i = 0; i < D_Info.J_Info[l].M_Class.Count; i++)
            {
                GameObject Video_Image = Instantiate(VideoImage_Pre_One, _MoviePos_One_Ctrl[l].MainButton_One);
                ImageInfo imageInfo_One = Video_Image.GetComponentInChildren<ImageInfo>();
                _MoviePos_One_Ctrl[l].Video_One.Add(Video_Image.GetComponent<RectTransform>());
                // ImageInfo stores the video index i, category m and style s; ClickMovie reads
                // them back from the clicked card.
                imageInfo_One.i = i;
                imageInfo_One.m = l;
                imageInfo_One.s = s;
                Video_Image.GetComponent<ScrollBar_Ctrl_One>().MovieGroup = _MoviePos_One_Ctrl[l].MainButton_One;
                Transform left_obj = Video_Image.transform.GetChild(1);
                left_obj.GetComponent<Image>().sprite = MovieImage_LeftImage[s];
                if (s <= 1)
                {
                    s += 1;
                }
                else
                {
                    s = 0;
                }
                Video_Image.GetComponent<RectTransform>().anchoredPosition = new Vector3(x, 2);
                x += 910;
                // Titles longer than 12 characters are split: the first 12 go to child 1 and the
                // rest to child 0. A 15-character title puts characters 0 to 11 in child 1 and 12
                // to 14 in child 0. Shorter titles leave child 0's text as instantiated.
                if (D_Info.J_Info[l].M_Class[i].title.Length <= 12)
                {
                    left_obj.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[l].M_Class[i].title;
                }
                else if (D_Info.J_Info[l].M_Class[i].title.Length > 12)
                {
                    left_obj.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[l].M_Class[i].title.Substring(0, 12);
                    left_obj.GetChild(0).GetComponent<Text>().text = D_Info.J_Info[l].M_Class[i].title.Substring(12, D_Info.J_Info[l].M_Class[i].title.Length - 12);
                }

                WWW web_Image = new WWW(D_Info.J_Info[l].M_Class[i].ImagePath);
                // Waits for the download before building the sprite, so cards receive their
                // thumbnails one at a time.
                yield return web_Image;
                Texture2D texture = web_Image.texture;
                Sprite thumbnail = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.8f, 0.8f), 100);
                Video_Image.transform.GetChild(0).GetComponent<Image>().sprite = thumbnail;
                // Carousel cards always pass 0, so ClickMovie takes their players from panel 0's
                // set in _avproClass.
                Video_Image.GetComponentInChildren<Button>().onClick.AddListener(() => { ClickMovie(0); });
            }
        }
        // Shows category 0's carousel group. This and the following lines assume at least one
        // category with at least one video.
        _MoviePos_One_Ctrl[0].MainButton_One.gameObject.SetActive(true);
        maxValue = D_Info.J_Info[0].M_Class.Count;
        M_MainTitle_Ctrl.instance.CtrlTitleBG();

        yield return new WaitForSeconds(0.1f);
        // Extra panel height for category 0's videos beyond the first: 4 videos give 3 * 290 =
        // 870.
        int CtrImage_Y = (D_Info.J_Info[0].M_Class.Count - 1) * 290;
        for (int l = 0; l < 3; l++)
        {
            video_Class.Add(new Video_Class());
            for (int j = 0; j < D_Info.J_Info.Length; j++)
            {
                GameObject button = Instantiate(MainButton_Pre, MainButtonGroup[l]);
                // Buttons, MovieVidoe entries and groups are added in category order, so index j
                // names the same category in mainButtonGroup, movieVidoe, moviePos and
                // _avproClass.
                mainButtonGroup[l]._button.Add(button);
                movieVidoe[l].MovieVidoe.Add(new MovieVidoe());
                button.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                int _l = l;
                int _j = j;
                // Captured for each button together with _l and _j; MainButtonEvent uses it to
                // size the panel for that category.
                int _lastIndex = D_Info.J_Info[j].M_Class.Count - 1;
                button.GetComponent<Button>().onClick.AddListener(() => { MainButtonEvent(_l, _j,_lastIndex); });
                Text mainButtonText = button.GetComponentInChildren<Text>();
                mainButtonText.text = D_Info.J_Info[j].Main;
                mainButtonGroup[l]._button[0].GetComponent<Image>().sprite 
                    = TextImage_Click;
                mainButtonGroup[l]._button[0].GetComponentInChildren<Text>().color = TxtColor_Click;
                mainButtonText.fontSize = 34;
                GameObject movieGroup = Instantiate(MovieGroup_Pre, MovieGroup[l]);
                // Offsets the group by half the column height to centre it. Cards sit at y 0,
                // -290, -580 and so on, so with 4 videos posY is 145 * 3 = 435 and the cards span
                // 435 to -435.
                int posY = 145 * (D_Info.J_Info[j].M_Class.Count - 1);
                movieGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, posY);
                moviePos[l].Group_pos.Add(movieGroup.GetComponent<RectTransform>());
                movieGroup.SetActive(false);
                int y = 0;
                int s = 0;
                for (int i = 0; i < D_Info.J_Info[j].M_Class.Count; i++)
                {
                    GameObject Video_Image = Instantiate(VideoImage_Pre);
                    // Each panel gets its own MediaPlayer for every video, so each video is opened
                    // three times.
                    GameObject avPro = Instantiate(MediaPlayer_Pre);
                    Video_Image.transform.SetParent(moviePos[l].Group_pos[j]);
                    video_Class[l]._Video.Add(Video_Image);
                    movieVidoe[l].MovieVidoe[j].MovieVidoe_Rect.Add(Video_Image.GetComponent<RectTransform>());
                    // Players sit under the panel's AVProMediaGroup, but DestroyAll finds them by
                    // the "AVPro Media" tag. They are therefore removed on reload only if
                    // MediaPlayer_Pre carries that tag.
                    avPro.transform.SetParent(AVProMediaGroup[l]);
                    Video_Image.GetComponent<ScrollBar_Ctrl>().groupNum = l;
                    Video_Image.GetComponent<ScrollBar_Ctrl>().OutSide_Trans = MovieGroup[l];
                    Video_Image.GetComponent<ScrollBar_Ctrl>().SetTrans = moviePos[l].Group_pos[j];
                    ImageInfo imageInfo = Video_Image.GetComponentInChildren<ImageInfo>();
                    imageInfo.i = i;
                    imageInfo.m = j;
                    imageInfo.s = s;
                    Transform left_obj = Video_Image.transform.GetChild(1);
                    left_obj.GetComponent<Image>().sprite = MovieImage_LeftImage[s];
                    if (s <= 1)
                    {
                        s += 1;
                    }
                    else
                    {
                        s = 0;
                    }
                    Video_Image.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, y);
                    y -= 290;
                    if (D_Info.J_Info[j].M_Class[i].title.Length <= 12)
                    {
                        left_obj.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[i].title;
                    }
                    else if (D_Info.J_Info[j].M_Class[i].title.Length > 12)
                    {
                        left_obj.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[i].title.Substring(0, 12);
                        left_obj.GetChild(0).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[i].title.Substring(12, D_Info.J_Info[j].M_Class[i].title.Length - 12);
                    }

                    MediaPlayer MP = avPro.GetComponent<MediaPlayer>();
                    // Registered in card order, so _media[i] of avproGroup[j] plays card i of
                    // category j. The video is opened without autoplay.
                    _avproClass[l].avproGroup[j]._media.Add(MP);
                    MP.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, 
                        D_Info.J_Info[j].M_Class[i].urlPath, false);
                    MP.m_AutoOpen = true;
                    WWW web_Image = new WWW(D_Info.J_Info[j].M_Class[i].ImagePath);
                    yield return web_Image;
                    Texture2D texture = web_Image.texture;
                    Sprite thumbnail = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.8f, 0.8f), 100);
                    Video_Image.transform.GetChild(0).GetComponent<Image>().sprite = thumbnail;
                    // Passes the panel number, so ClickMovie uses that panel's players and play
                    // page.
                    Video_Image.GetComponentInChildren<Button>().onClick.AddListener(() => { ClickMovie(_l); });
                }
                // Scroll snapping starts bound to category 0 in every panel. MainButtonEvent
                // rebinds it when the category changes.
                SR_Snap[l].panel = moviePos[l].Group_pos[0];
            }

            // Each panel's main player starts on category 0, video 0.
            groupInfo[l].mainPlayer._mediaPlayer = _avproClass[l].avproGroup[0]._media[0];
            UDValue[l] = D_Info.J_Info[0].M_Class.Count;
            // Panel height is 890 plus 290 per extra video of category 0; with 4 videos that is
            // 890 + 870 = 1760.
            MovieGroup[l].sizeDelta = new Vector2(550, 890 + CtrImage_Y);
            MovieGroup[l].anchoredPosition = new Vector2(0, 0);
            Movie_Rect[l] = moviePos[l].Group_pos[0];
            // Scroll limits are half the panel height minus 225 in each direction; a height of
            // 1760 gives 655 and -655.
            SR_Snap[l].Y_up_limint = MovieGroup[l].sizeDelta.y / 2 - 225;
            SR_Snap[l].Y_down_limint = (MovieGroup[l].sizeDelta.y / 2) * -1 + 225;
        }
        // These groups must be active before the loop below, because GetComponentsInChildren
        // without includeInactive skips inactive objects.
        moviePos[0].Group_pos[0].gameObject.SetActive(true);
        moviePos[1].Group_pos[0].gameObject.SetActive(true);
        moviePos[2].Group_pos[0].gameObject.SetActive(true);
        // The carousel player starts on panel 0's first player.
        mainMovie._mediaPlayer = _avproClass[0].avproGroup[0]._media[0];
        // The carousel starts on category 0, the one shown, with the strip back at 0. MaxGroupVideo
        // is (count - 2) * 910: with 5 videos that is 2730, the x of the last slot. OneModCheck
        // resets it for the category shown, since Next_Btn and Back_Btn wrap that category's items
        // across this bound.
        MaxGroupVideo = (_MoviePos_One_Ctrl[0].Video_One.Count - 2) * 910;
        GroupNum_One = 0;
        MovieGroup_Pos.anchoredPosition = Vector2.zero;

        yield return new WaitForSeconds(0.1f);
        // Gives each panel's snapper the cards of category 0, matched by name. "MovieImage(Clone)"
        // is the name Unity gives an instantiated copy of a prefab named MovieImage, so renaming
        // that prefab leaves the list empty.
        for (int i = 0; i < SR_Snap.Length; i++)
        {
            List<Transform> thumbnails = new List<Transform>();
            Transform[] images = moviePos[i].Group_pos[0].GetComponentsInChildren<Transform>();
            for (int k = 0; k < images.Length; k++)
            {
                if(images[k].name == "MovieImage(Clone)")
                {
                    thumbnails.Add(images[k]);
                }
            }
            // Three-card snapping needs at least three cards; MainButtonEvent applies the same
            // threshold when the category changes.
            if(thumbnails.Count >= 3)
            {
                SR_Snap[i].IsThree = true;
            }
            else
            {
                SR_Snap[i].IsThree = false;
            }
            SR_Snap[i].CreateObj(thumbnails);
            _scrollRest[i].content = moviePos[i].Group_pos[0];
        }
        // Loading ends only here, which also allows mode switches and new loads again.
        Loading_Obj.SetActive(false);
        JsonLoading = false;
    }
    /// <summary>
    /// Re-lays a panel for a category with three or more videos. All category groups of the panel
    /// return to the origin, and the chosen category's cards are stacked down from y = 580 in steps
    /// of 290, so 5 cards end at 580, 290, 0, -290 and -580. The snapper limits come from the
    /// current panel height, so MovieGroup[GroupNum].sizeDelta must be set before the call. Only
    /// active cards are found, so the group must be active.
    /// </summary>
    public void Video_Set(int GroupNum,int category)
    {
        for (int i = 0; i < moviePos[GroupNum].Group_pos.Count; i++)
        {
            moviePos[GroupNum].Group_pos[i].anchoredPosition = new Vector2(0, 0);
        }
        List<Transform> thumbnails = new List<Transform>();
        Transform[] images = moviePos[GroupNum].Group_pos[category].GetComponentsInChildren<Transform>();
        int y = 580;
        for (int k = 0; k < images.Length; k++)
        {
            if (images[k].name == "MovieImage(Clone)")
            {
                thumbnails.Add(images[k]);
                images[k].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
                y -= 290;
            }
        }
        SR_Snap[GroupNum].panel = moviePos[GroupNum].Group_pos[category];
        SR_Snap[GroupNum].Y_up_limint = MovieGroup[GroupNum].sizeDelta.y / 2 - 225;
        SR_Snap[GroupNum].Y_down_limint = (MovieGroup[GroupNum].sizeDelta.y / 2) * -1 + 225;
        SR_Snap[GroupNum].CreateObj(thumbnails);
        _scrollRest[GroupNum].content = moviePos[GroupNum].Group_pos[category];
        Movie_Rect[GroupNum] = moviePos[GroupNum].Group_pos[category];
    }
    #region Button Event

    /// <summary>
    /// Category button handler. In the carousel, Num and category are the same category index. In
    /// the panel layout, Num is the panel and category is the category to show there.
    /// </summary>
    public void MainButtonEvent(int Num, int category,int lastIndex)
    {
        if (IsOnMod)
        {
            GroupNum_One = Num;
            OneModCheck(Num, category);
        }
        else
        {
            // Resets every button of the panel to idle before highlighting the chosen one, so
            // exactly one stays highlighted.
            for (int i = 0; i < mainButtonGroup[Num]._button.Count; i++)
            {
                mainButtonGroup[Num]._button[i].GetComponent<Image>().sprite = TextImage_Idel;
                mainButtonGroup[Num]._button[i].GetComponentInChildren<Text>().color = TxtColor_Idel;
            }
            mainButtonGroup[Num]._button[category].GetComponent<Image>().sprite = TextImage_Click;
            mainButtonGroup[Num]._button[category].GetComponentInChildren<Text>().color = TxtColor_Click;
            // lastIndex is the category's video count minus 1. For example, 4 videos give
            // 870 + 3 * 290 = 1740.
            MovieGroup[Num].sizeDelta = new Vector2(550, 870 + (lastIndex*290));
            UDValue[Num] = D_Info.J_Info[category].M_Class.Count;
            // Hides all category groups of the panel; the next line shows only the chosen one.
            SliderOffAllBool(Num, category);
            moviePos[Num].Group_pos[category].gameObject.SetActive(true);
            // Categories with three or more cards go through Video_Set, which re-lays them and
            // rebinds snapping. Smaller categories are bound directly, with three-card mode off.
            if (movieVidoe[Num].MovieVidoe[category].MovieVidoe_Rect.Count >= 3)
            {
                SR_Snap[Num].IsThree = true;
                Video_Set(Num, category);
            }
            else
            {
                MovieGroup[Num].anchoredPosition = new Vector2(0, 0);
                SR_Snap[Num].IsThree = false;
                SR_Snap[Num].panel = moviePos[Num].Group_pos[category];
                _scrollRest[Num].content = moviePos[Num].Group_pos[category];
                Movie_Rect[Num] = moviePos[Num].Group_pos[category];
            }
            // On both paths, the shown group ends at the origin.
            moviePos[Num].Group_pos[category].anchoredPosition = Vector2.zero;
        }
    }
    /// <summary>
    /// 關閉所有分類的子物件(Group_pos)
    /// </summary>
    public void SliderOffAllBool(int Num, int category)
    {
        for (int i = 0; i < moviePos[Num].Group_pos.Count; i++)
        {
            moviePos[Num].Group_pos[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Switches the carousel to a category. Num selects the data, the group and the wrap bound;
    /// category selects the highlighted button. MainButtonEvent passes the same value for both.
    /// </summary>
    public void OneModCheck(int Num, int category)
    {
        maxValue = D_Info.J_Info[Num].M_Class.Count;
        // With 5 videos the bound is 3 * 910 = 2730; with 3 videos it is 910.
        MaxGroupVideo = (_MoviePos_One_Ctrl[Num].Video_One.Count - 2) * 910;
        for (int i = 0; i < MainButton_One.Count; i++)
        {
            MainButton_One[i].GetComponent<Image>().sprite = TextImage_Idel;
            MainButton_One[i].GetComponentInChildren<Text>().color = TxtColor_Idel;
        }
        MainButton_One[category].GetComponent<Image>().sprite = TextImage_Click;
        MainButton_One[category].GetComponentInChildren<Text>().color = TxtColor_Click;
        for (int i = 0; i < _MoviePos_One_Ctrl.Count; i++)
        {
            _MoviePos_One_Ctrl[i].MainButton_One.gameObject.SetActive(false);
        }
        _MoviePos_One_Ctrl[Num].MainButton_One.gameObject.SetActive(true);
        // With three or more videos the strip stays at 0. One or two videos shift it right by 910,
        // so two cards laid out at -910 and 0 appear at 0 and 910.
        if (maxValue > 2)
        {
            MovieGroup_Pos.anchoredPosition = Vector2.zero;
        }
        else if (maxValue <= 2)
        {
            MovieGroup_Pos.anchoredPosition = new Vector3(910, 0, 0);
        }
    }
    //影片內容點選
    public void ClickMovie(int Num)
    {
        if (IsOnMod == true)
        {
            ImageInfo imageInfo = EventSystem.current.currentSelectedGameObject.GetComponentInParent<ImageInfo>();
            mainMovie._mediaPlayer = _avproClass[Num].avproGroup[imageInfo.m]._media[imageInfo.i];
            PlayPage.GetComponent<Image>().sprite = PlayerPageBGImage_One[imageInfo.s];
            // A fixed suffix is appended and underscores are removed before display.
            string title = D_Info.J_Info[imageInfo.m].M_Class[imageInfo.i].title + "紀錄片";
            MovieTitle_One.text = title.Replace("_", "");
            movieBar_Ctrl_One.PlayingPlayer = mainMovie._mediaPlayer;
            PlayPage.SetActive(true);
            string extension = mainMovie._mediaPlayer.m_VideoPath;
            // The last three characters of the video path, in any case, decide the controls: mp4,
            // mov and avi show them all, and any other ending hides them all.
            extension = extension.Substring(extension.Length - 3, 3).ToLower();
            if (extension == "mp4" || extension =="mov" || extension == "avi")
            {
                Pause_Btn.SetActive(true);
                Play_Btn.SetActive(true);
                sPlay_Btn.SetActive(true);
                Voice_Btn.SetActive(true);
                SliderBar_Obj.SetActive(true);
            }
            else
            {
                Pause_Btn.SetActive(false);
                Play_Btn.SetActive(false);
                sPlay_Btn.SetActive(false);
                Voice_Btn.SetActive(false);
                SliderBar_Obj.SetActive(false);
            }
            // Fits the player frame to the video's size. A width/height ratio below 0.621 fixes
            // the width at 1142; otherwise the height is fixed at 710. A 1080x1920 video (ratio
            // 0.5625) gets about 1142x2030, and a 1920x1080 video gets about 1262x710.
            int VWidth = mainMovie._mediaPlayer.Info.GetVideoWidth();
            int VHeight = mainMovie._mediaPlayer.Info.GetVideoHeight();
            if ((float)VWidth / VHeight < 0.621f)
            {
                float scale = 1142f / VWidth;
                float finalValue = scale * VHeight;
                Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta = new Vector2(1142, finalValue);
                Play_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(1142, finalValue);
            }
            else
            {
                float scale = 710f / VHeight;
                float finalValue = VWidth * scale;
                Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta = new Vector2(finalValue, 710);
                Play_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(finalValue, 710);
            }
            return;
        }
        else
        {
            // The same flow for panel Num, using that panel's player, play page, controls and
            // PauseVideo_Btn.
            ImageInfo imageInfo = EventSystem.current.currentSelectedGameObject.GetComponentInParent<ImageInfo>();
            groupInfo[Num].mainPlayer._mediaPlayer = _avproClass[Num].avproGroup[imageInfo.m]._media[imageInfo.i];
            groupInfo[Num].PlayPage.GetComponent<Image>().sprite = PlayerPageBGImage[imageInfo.s];
            string title = D_Info.J_Info[imageInfo.m].M_Class[imageInfo.i].title + "紀錄片";
            groupInfo[Num].PlayMovieName.text = title.Replace("_", "");
            movieBar_Ctrl[Num].PlayingPlayer = groupInfo[Num].mainPlayer._mediaPlayer;
            groupInfo[Num].PlayPage.SetActive(true);
            string extension = groupInfo[Num].mainPlayer._mediaPlayer.m_VideoPath;
            extension = extension.Substring(extension.Length - 3, 3).ToLower();
            if (extension == "mp4" || extension == "mov" || extension == "avi")
            {
                groupInfo[Num].Pause_Btn.SetActive(true);
                groupInfo[Num].Player_Btn.SetActive(true);
                groupInfo[Num].sPlayer_Btn.SetActive(true);
                groupInfo[Num].Voice_Btn.SetActive(true);
                groupInfo[Num].SilderBar_Obj.SetActive(true);
            }
            else
            {
                groupInfo[Num].Pause_Btn.SetActive(false);
                groupInfo[Num].Player_Btn.SetActive(false);
                groupInfo[Num].sPlayer_Btn.SetActive(false);
                groupInfo[Num].Voice_Btn.SetActive(false);
                groupInfo[Num].SilderBar_Obj.SetActive(false);
            }
            int VWidth = groupInfo[Num].mainPlayer._mediaPlayer.Info.GetVideoWidth();
            int VHeight = groupInfo[Num].mainPlayer._mediaPlayer.Info.GetVideoHeight();

            // Fits against 900 by 545, and 0.6055 is about 545 / 900. A 1080x1920 video gets 900
            // by about 1600, and a 1920x1080 video gets about 969 by 545.
            if ((float)VWidth / VHeight < 0.6055f)
            {
                float scale = 900f / VWidth;
                float finalValue = scale * VHeight;
                PauseVideo_Btn[Num].GetComponent<RectTransform>().sizeDelta = new Vector2(900, finalValue);
                groupInfo[Num].Player_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(900, finalValue);
            }
            else
            {
                float scale = 545f / VHeight;
                float finalValue = VWidth * scale;
                PauseVideo_Btn[Num].GetComponent<RectTransform>().sizeDelta = new Vector2(finalValue, 545);
                groupInfo[Num].Player_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(finalValue, 545);
            }
        }
    }
    /// <summary>
    /// Acts only in the carousel, on the cards of category GroupNum_One; maxValue selects the rule.
    /// </summary>
    public void Next_Btn(int Num)
    {
        if(IsOnMod)
        {
            if (maxValue > 3)
            {
                // With more than three cards, each card moves 910 left, and a card at or past
                // -MaxGroupVideo wraps to 910. With 5 cards (bound 2730) starting at -910 to 2730,
                // two presses bring the first card to -2730, and the third press sends it to 910
                // while the others shift left.
                for (int i = 0; i < _MoviePos_One_Ctrl[GroupNum_One].Video_One.Count; i++)
                {
                    if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition.x <= -MaxGroupVideo)
                    {
                        _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition = new Vector2(910, 0);
                    }
                    else
                    {
                        _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition = _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition - new Vector2(910, 0);
                    }
                }
            }
            else if (maxValue == 3)
            {
                // Exactly three cards rotate among -910, 0 and 910, keyed on card 0's x and
                // compared exactly against the values set in LoadInfo and here. Starting from
                // -910, 0, 910, one press gives 0, 910, -910.
                if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == -910)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(0, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(-910, 0, 0);
                }
                else if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == 0)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(-910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(0, 0, 0);
                }
                else if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == 910)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(-910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(0, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(910, 0, 0);
                }
            }
            else
            {
                // With one or two cards the whole strip moves instead, 910 left while x is above
                // (maxValue - 2) * -910. With two cards the bound is 0, so the strip goes from 910
                // to 0 in one press; with one card the bound is 910 and the strip stays put.
                if(MovieGroup_Pos.anchoredPosition.x > ((maxValue-2) * -910))
                {
                    MovieGroup_Pos.anchoredPosition -= new Vector2(910, 0);
                }
            }
        }
    }
    /// <summary>
    /// Mirror of Next_Btn for the carousel.
    /// </summary>
    public void Back_Btn(int Num)
    {
        if (IsOnMod)
        {
            if (maxValue > 3)
            {
                for (int i = 0; i < _MoviePos_One_Ctrl[GroupNum_One].Video_One.Count; i++)
                {
                    // Cards move 910 right, and a card at or past MaxGroupVideo wraps to -910.
                    // With 5 cards at -910 to 2730, the card at 2730 goes to -910 while the card
                    // that was there moves to 0.
                    if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition.x >= MaxGroupVideo)
                    {
                        _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition = new Vector2(-910, 0);
                    }
                    else
                    {
                        _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition = _MoviePos_One_Ctrl[GroupNum_One].Video_One[i].anchoredPosition + new Vector2(910, 0);
                    }
                }
            }
            else if (maxValue == 3)
            {
                // Three cards rotate the other way: -910, 0, 910 becomes 910, -910, 0.
                if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == -910)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(-910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(0, 0, 0);
                }
                else if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == 0)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(-910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(0, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(910, 0, 0);
                }
                else if (_MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition.x == 910)
                {
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[0].anchoredPosition = new Vector3(0, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[1].anchoredPosition = new Vector3(910, 0, 0);
                    _MoviePos_One_Ctrl[GroupNum_One].Video_One[2].anchoredPosition = new Vector3(-910, 0, 0);
                }
            }
            else
            {
                // The strip moves right by 910 while x is below 1, so from 0 it reaches 910 and
                // stops there.
                if (MovieGroup_Pos.anchoredPosition.x < 1)
                {
                    MovieGroup_Pos.anchoredPosition += new Vector2(910, 0);
                }
            }
        }
    }
    #endregion
    #region Mod
    /// <summary>
    /// Switches to the three-panel layout unless a load is running. It closes each panel's play
    /// page and rewinds and stops that panel's main player.
    /// </summary>
    public void ChangeMod()
    {
        if (!JsonLoading)
        {
            IsOnMod = false;
            OneMod_Obj.SetActive(false);
            ThreeMod_Obj.SetActive(true);
            // Returns the carousel strip offset to 0 while the carousel is hidden.
            MovieGroup_Pos.anchoredPosition = new Vector2(0, 0);
            for (int i = 0; i < 3; i++)
            {
                groupInfo[i].PlayPage.SetActive(false);
                groupInfo[i].mainPlayer._mediaPlayer.Control.Seek(0);
                groupInfo[i].mainPlayer._mediaPlayer.Control.Stop();
            }
        }
    }
    /// <summary>
    /// Switches to the carousel unless a load is running, closing its play page and stopping and
    /// rewinding its player.
    /// </summary>
    public void ChangeMod_One()
    {
        if (!JsonLoading)
        {
            IsOnMod = true;
            OneMod_Obj.SetActive(true);
            ThreeMod_Obj.SetActive(false);
            PlayPage.SetActive(false);
            mainMovie._mediaPlayer.Control.Stop();
            mainMovie._mediaPlayer.Control.Seek(0);
        }
    }
    #endregion

    /// <summary>
    /// Plays the current player and hides its play button. In the panel layout, the panel's
    /// PauseVideo_Btn is shown by PlayerMovie_CtrlPauseBtn instead.
    /// </summary>
    public void PlayerMovie(int Num)
    {
        if (IsOnMod == true)
        {
            Pause_Btn_Video.SetActive(true);
            mainMovie._mediaPlayer.Control.Play();
            Play_Btn.SetActive(false);
        }
        else
        {
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Play();
            groupInfo[Num].Player_Btn.SetActive(false);
        }
    }
    public void PlayerMovie_CtrlPauseBtn(int num)
    {
        PauseVideo_Btn[num].SetActive(true);
    }
    /// <summary>
    /// Pauses and shows the play button again. In the panel layout, PauseVideo_Btn is hidden by
    /// PauseVideo_BtnEvent instead.
    /// </summary>
    public void PauseMovie(int Num)
    {
        if (IsOnMod == true)
        {
            Pause_Btn_Video.SetActive(false);
            mainMovie._mediaPlayer.Control.Pause();
            Play_Btn.SetActive(true);
        }
        else
        {
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Pause();
            groupInfo[Num].Player_Btn.SetActive(true);
        }
    }
    public void PauseVideo_BtnEvent(int num)
    {
        PauseVideo_Btn[num].SetActive(false);
    }
    /// <summary>
    /// Stops and rewinds before closing the play page. It also restores volume 1 and the VoiceOn
    /// icon, so the next video starts audible and the icon matches.
    /// </summary>
    public void Exit_Btn(int Num)
    {
        if (IsOnMod == true)
        {
            mainMovie._mediaPlayer.Control.Stop();
            mainMovie._mediaPlayer.Control.Seek(0);
            mainMovie._mediaPlayer.Control.SetVolume(1);
            Vioce_Btn_One.sprite = VoiceOn;
            PlayPage.SetActive(false);
        }
        else
        {
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Stop();
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Seek(0);
            groupInfo[Num].mainPlayer._mediaPlayer.Control.SetVolume(1);
            Vioce_Three[Num].sprite = VoiceOn;
            groupInfo[Num].PlayPage.SetActive(false);
        }
    }
    /// <summary>
    /// The clicked button's sprite holds the mute state. VoiceOn means audible, so a click mutes
    /// and shows VoiceOff; any other sprite unmutes and shows VoiceOn. It must run from that
    /// button's click, since it reads EventSystem.current.currentSelectedGameObject.
    /// </summary>
    public void NoVoice(DisplayUGUI video)
    {
        Image voiceImage = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();
        if (voiceImage.sprite == VoiceOn)
        {
            video._mediaPlayer.Control.SetVolume(0);
            voiceImage.sprite = VoiceOff;
        }
        else
        {
            video._mediaPlayer.Control.SetVolume(1);
            voiceImage.sprite = VoiceOn;
        }
    }
    /// <summary>
    /// Shows the loading overlay and destroys what LoadInfo built, then clears the lists that
    /// indexed it, so the next LoadInfo fills them from index 0. The destroy loops come before the
    /// Clear calls because they need the stored references.
    /// </summary>
    public void DestroyAll()
    {
        Loading_Obj.SetActive(true);
        for(int i = 0;i < 3;i++)
        {
            for(int j = 0;j < mainButtonGroup[i]._button.Count;j++)
            {
                Destroy(mainButtonGroup[i]._button[j]);
            }
        }
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < moviePos[i].Group_pos.Count; j++)
            {
                // Destroying a category group also removes the cards parented under it.
                Destroy(moviePos[i].Group_pos[j].gameObject);
            }
        }
        // Players are found by tag rather than through _avproClass, whose groups are cleared
        // below.
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag("AVPro Media"))
        {
            Destroy(obj);
        }
        for (int i = 0; i < _MoviePos_One_Ctrl.Count; i++)
        {
            for(int j = 0;j < _MoviePos_One_Ctrl[i].Video_One.Count;j++)
            {
                Destroy(_MoviePos_One_Ctrl[i].Video_One[j].gameObject);
            }
            Destroy(_MoviePos_One_Ctrl[i].MainButton_One.gameObject);
        }
        for (int i = 0; i < MainButton_One.Count; i++)
        {
            Destroy(MainButton_One[i]);
        }
        _MoviePos_One_Ctrl.Clear();
        MainButton_One.Clear();
        // The panel lists mainButtonGroup, moviePos, movieVidoe and _avproClass keep their three
        // entries; only their inner lists are cleared.
        mainButtonGroup[0]._button.Clear();
        mainButtonGroup[1]._button.Clear();
        mainButtonGroup[2]._button.Clear();

        moviePos[0].Group_pos.Clear();
        moviePos[1].Group_pos.Clear();
        moviePos[2].Group_pos.Clear();
        movieVidoe[0].MovieVidoe.Clear();
        movieVidoe[1].MovieVidoe.Clear();
        movieVidoe[2].MovieVidoe.Clear();
        _avproClass[0].avproGroup.Clear();
        _avproClass[1].avproGroup.Clear();
        _avproClass[2].avproGroup.Clear();
        video_Class.Clear();
    }
}
