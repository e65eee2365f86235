using MQTTnet;
using MQTTnet.Server;
using RenderHeads.Media.AVProVideo;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each job through the example's scene, with an MQTTnet broker on a free loopback port and the
/// catalogue published to it, as the kiosk gets it when it runs.
/// </summary>
public class KioskTests : IDisposable
{
    /// <summary>
    /// Shared by the publisher in Publish and the subscribing Kiosk, so both must use this one
    /// value.
    /// </summary>
    const string Topic = "test/catalogue";
    /// <summary>
    /// Given to the first video of every category. The caption test expects it split into two
    /// 12-character halves: "Sunrise_over" in child 1 and "_the_harbour" in child 0.
    /// </summary>
    const string LongTitle = "Sunrise_over_the_harbour";
    /// <summary>
    /// Static, so ffmpeg runs once when the class is first used rather than once per test.
    /// </summary>
    static readonly string Media = MakeMedia();
    readonly MqttServer broker;
    readonly int port;
    readonly Kiosk kiosk;
    readonly GroupCtrl g;

    public KioskTests()
    {
        // Port 0 makes the OS pick a free port. The listener is stopped right after reading it so
        // the broker can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(port).Build());
        // Blocking here means the broker is listening before the Kiosk below tries to connect.
        broker.StartAsync().Wait();
        kiosk = new Kiosk("127.0.0.1", port, Topic);
        g = kiosk.Ctrl;
    }

    public void Dispose()
    {
        broker.StopAsync().Wait();
        broker.Dispose();
    }

    [Fact]
    public void CatalogueLoadsOnBothScreens()
    {
        LoadHarbour();

        Assert.False(g.Loading_Obj.activeSelf);
        Assert.Equal("Harbour", g.MainTitle_One.text);
        Assert.Equal("Harbour", g.MainTitle_Three.text);
        Assert.Equal(new[] { "Boats", "People" }, g.MainButton_One.Select(Label));
        // Boats has four videos, laid out 910 apart with the first one slot to the left of centre.
        Assert.Equal(new float[] { -910, 0, 910, 1820 }, g._MoviePos_One_Ctrl[0].Video_One.Select(r => r.anchoredPosition.x));
        Transform caption = g._MoviePos_One_Ctrl[0].Video_One[0].GetChild(1);
        Assert.Equal("Sunrise_over", caption.GetChild(1).GetComponent<Text>().text);
        Assert.Equal("_the_harbour", caption.GetChild(0).GetComponent<Text>().text);
        for (int n = 0; n < 3; n++)
        {
            Assert.Equal(new[] { "Boats", "People" }, g.mainButtonGroup[n]._button.Select(Label));
            // Six players per panel, one for each video in the whole catalogue (4 from Boats plus
            // 2 from People).
            Assert.Equal(6, g.AVProMediaGroup[n].childCount);
            Assert.Equal(Url("upper.MOV"), g._avproClass[n].avproGroup[0]._media[2].m_VideoPath);
            Assert.Equal(Url("tall.mp4"), g._avproClass[n].avproGroup[1]._media[1].m_VideoPath);
            Assert.Equal(1760, g.MovieGroup[n].sizeDelta.y);
            Assert.Equal(655, g.SR_Snap[n].Y_up_limint);
            Assert.Equal(-655, g.SR_Snap[n].Y_down_limint);
        }
        // The title background is the title's preferred width plus 100 of padding, with a fixed
        // height of 120.
        Assert.Equal(g.MainTitle_One.preferredWidth + 100, M_MainTitle_Ctrl.instance.TitleBG[0].sizeDelta.x);
        Assert.Equal(120, M_MainTitle_Ctrl.instance.TitleBG[0].sizeDelta.y);
    }

    [Fact]
    public void NewCatalogueWaitsForTheLoadingOneThenReplacesIt()
    {
        // Published without waiting, so RunUntil can catch the kiosk in the middle of loading
        // before the next catalogue arrives.
        Publish("Harbour", Harbour);
        RunUntil(() => g.JsonLoading);
        // Load waits until the loaded title is "City", so this proves the second catalogue
        // replaces the first.
        Load("City", ("Streets", new[] { "wide.mp4", "tall.mp4" }), ("Squares", new[] { "wide.mp4", "wide.mp4", "tall.mp4" }));

        Assert.Equal(new[] { "Streets", "Squares" }, g.MainButton_One.Select(Label));
        Assert.Equal(2, g.MainButtonGroup_Trans.childCount);
        // Five thumbnails: two for Streets plus three for Squares. The Harbour ones must all be
        // gone.
        Assert.Equal(5, g.MovieGroup_Pos.GetComponentsInChildren<ImageInfo>().Length);
        for (int n = 0; n < 3; n++)
        {
            Assert.Equal(2, g.MainButtonGroup[n].childCount);
            Assert.Equal(5, g.MovieGroup[n].GetComponentsInChildren<ImageInfo>().Length);
            Assert.Equal(5, g.AVProMediaGroup[n].childCount);
            Assert.False(g.SR_Snap[n].IsThree);
        }
        Assert.Equal(new[] { 5, 5, 5 }, g.video_Class.Select(c => c._Video.Count));
        // A panel counts only the new thumbnails of a category: Streets has two.
        Click(kiosk.Find("OneMod/ThreePanels"));
        Click(g.mainButtonGroup[1]._button[0]);
        Assert.False(g.SR_Snap[1].IsThree);
    }

    [Fact]
    public void ChoosingACategoryShowsOnlyItsVideos()
    {
        LoadHarbour();
        // People has two videos, so maxValue becomes 2 and the strip is shifted to 910. Boats,
        // below, gives 4 and 0.
        Click(g.MainButton_One[1]);
        AssertHighlighted(g.MainButton_One, 1);
        Assert.Equal(new[] { false, true }, g._MoviePos_One_Ctrl.Select(c => c.MainButton_One.gameObject.activeSelf));
        Assert.Equal((2, 910f), (g.maxValue, g.MovieGroup_Pos.anchoredPosition.x));
        Click(g.MainButton_One[0]);
        Assert.Equal((4, 0f), (g.maxValue, g.MovieGroup_Pos.anchoredPosition.x));

        Click(kiosk.Find("OneMod/ThreePanels"));
        // Scrolls panel 1 so that the assertion that it is back at zero shows a category click
        // resets the scroll.
        g.MovieGroup[1].anchoredPosition = new Vector2(0, 300);
        Click(g.mainButtonGroup[1]._button[1]);
        AssertHighlighted(g.mainButtonGroup[1]._button, 1);
        // Choosing in panel 1 leaves panel 0 highlighting its first category.
        AssertHighlighted(g.mainButtonGroup[0]._button, 0);
        // Two videos give height 1160 and four give 1740. The difference of 580 is twice the 290
        // row spacing seen in the positions below.
        Assert.Equal((1160f, 2), (g.MovieGroup[1].sizeDelta.y, g.UDValue[1]));
        Assert.Equal(new[] { false, true }, g.moviePos[1].Group_pos.Select(group => group.gameObject.activeSelf));
        Assert.False(g.SR_Snap[1].IsThree);
        Assert.Equal(Vector2.zero, g.MovieGroup[1].anchoredPosition);
        Click(g.mainButtonGroup[1]._button[0]);
        Assert.Equal((1740f, 4), (g.MovieGroup[1].sizeDelta.y, g.UDValue[1]));
        Assert.True(g.SR_Snap[1].IsThree);
        Assert.Equal(new float[] { 580, 290, 0, -290 }, g.movieVidoe[1].MovieVidoe[0].MovieVidoe_Rect.Select(r => r.anchoredPosition.y));
    }

    [Fact]
    public void CarouselRotatesWrapsAndSlides()
    {
        string[] Videos(int count) => Enumerable.Repeat("wide.mp4", count).ToArray();
        Load("Browse", ("Five", Videos(5)), ("Eight", Videos(8)), ("Three", Videos(3)), ("Two", Videos(2)));
        // Reads the slot positions of whichever category GroupNum_One currently names.
        float[] Slots() => g._MoviePos_One_Ctrl[g.GroupNum_One].Video_One.Select(r => r.anchoredPosition.x).ToArray();

        Click(g.MainButton_One[1]);
        Press("Next", 6);
        // Each Next moves every slot 910 left, and a slot wraps by 8 × 910 = 7280. For example,
        // slot 0 goes -910 − 6 × 910 = −6370, plus 7280, giving 910.
        Assert.Equal(new float[] { 910, -5460, -4550, -3640, -2730, -1820, -910, 0 }, Slots());
        Press("Back", 6);
        Assert.Equal(new float[] { -910, 0, 910, 1820, 2730, 3640, 4550, 5460 }, Slots());

        Click(g.MainButton_One[2]);
        Press("Next", 1);
        // With three videos one press rotates the starting positions −910, 0, 910 by one slot, and
        // two Backs rotate them the other way.
        Assert.Equal(new float[] { 0, 910, -910 }, Slots());
        Press("Back", 2);
        Assert.Equal(new float[] { 910, -910, 0 }, Slots());

        Click(g.MainButton_One[3]);
        // With two videos the slots are not rotated. Only MovieGroup_Pos moves, and it returns to
        // the 910 it started at after the Backs.
        Press("Next", 2);
        Assert.Equal(0, g.MovieGroup_Pos.anchoredPosition.x);
        Press("Back", 2);
        Assert.Equal(910, g.MovieGroup_Pos.anchoredPosition.x);

        // A new catalogue starts the carousel again on its first category.
        Load("Again", ("Four", Videos(4)));
        Press("Next", 1);
        // A single Next from the first category's start (−910, 0, 910, 1820) moves each slot 910
        // left with no wrap yet.
        Assert.Equal(new float[] { -1820, -910, 0, 910 }, g._MoviePos_One_Ctrl[0].Video_One.Select(r => r.anchoredPosition.x));
        Assert.Equal(0, g.MovieGroup_Pos.anchoredPosition.x);
    }

    [Fact]
    public void OpeningAVideoShowsItsPageFittedToTheVideo()
    {
        LoadHarbour();
        // Video 0 of Boats is wide.mp4, so the play area should have a 16:9 shape.
        Open(-1, 0);
        MediaPlayer player = g._avproClass[0].avproGroup[0]._media[0];
        Assert.Same(player, g.mainMovie._mediaPlayer);
        Assert.Same(player, g.movieBar_Ctrl_One.PlayingPlayer);
        Assert.Equal("Page0", g.PlayPage.GetComponent<Image>().sprite.name);
        // The shown title is LongTitle with its underscores removed and a fixed suffix added.
        Assert.Equal("Sunriseovertheharbour紀錄片", g.MovieTitle_One.text);
        AssertControls(true, g.Pause_Btn, g.Play_Btn, g.sPlay_Btn, g.Voice_Btn, g.SliderBar_Obj);
        AssertSize(1262, 710, g.Play_Btn, g.Pause_Btn_Video);
        Open(-1, 1);
        AssertSize(1142, 2030, g.Play_Btn, g.Pause_Btn_Video);
        // Video 3 is thumb.png, a picture used as a video, so every playback control is hidden.
        Open(-1, 3);
        AssertControls(false, g.Pause_Btn, g.Play_Btn, g.sPlay_Btn, g.Voice_Btn, g.SliderBar_Obj);
        // Video 2 is the .MOV copy of wide.mp4, so the controls come back.
        Open(-1, 2);
        AssertControls(true, g.Pause_Btn, g.Play_Btn, g.sPlay_Btn, g.Voice_Btn, g.SliderBar_Obj);

        GroupInfo panel = g.groupInfo[2];
        Open(2, 0);
        player = g._avproClass[2].avproGroup[0]._media[0];
        Assert.Same(player, panel.mainPlayer._mediaPlayer);
        Assert.Same(player, g.movieBar_Ctrl[2].PlayingPlayer);
        Assert.True(panel.PlayPage.activeSelf);
        Assert.Equal("PanelPage0", panel.PlayPage.GetComponent<Image>().sprite.name);
        Assert.Equal("Sunriseovertheharbour紀錄片", panel.PlayMovieName.text);
        AssertSize(969, 545, panel.Player_Btn, g.PauseVideo_Btn[2]);
        Open(2, 1);
        AssertSize(900, 1600, panel.Player_Btn, g.PauseVideo_Btn[2]);
        Open(2, 3);
        AssertControls(false, panel.Pause_Btn, panel.Player_Btn, panel.sPlayer_Btn, panel.Voice_Btn, panel.SilderBar_Obj);
    }

    [Fact]
    public void PlayAndPauseToggleThePlayerAndTheirAreas()
    {
        LoadHarbour();
        foreach (int panel in new[] { -1, 1 })
        {
            string page = Open(panel, 0);
            GameObject play = kiosk.Find(page + "Play"), pauseArea = kiosk.Find(page + "PauseArea");
            // Each pair is a button and the playing state it should leave. The pause area is shown
            // only while playing, and the Play button only while paused.
            foreach ((string button, bool playing) in new[] { ("Play", true), ("PauseArea", false), ("SmallPlay", true), ("Pause", false) })
            {
                Click(kiosk.Find(page + button));
                Assert.Equal((playing, playing, !playing), (Player(panel).IsPlaying(), pauseArea.activeSelf, play.activeSelf));
            }
        }
    }

    [Fact]
    public void VoiceButtonMutesAndUnmutes()
    {
        LoadHarbour();
        foreach (int panel in new[] { -1, 2 })
        {
            GameObject voice = kiosk.Find(Open(panel, 0) + "Voice");
            Click(voice);
            Assert.Equal((0f, "VoiceOff"), (Player(panel).GetVolume(), voice.GetComponent<Image>().sprite.name));
            Click(voice);
            Assert.Equal((1f, "VoiceOn"), (Player(panel).GetVolume(), voice.GetComponent<Image>().sprite.name));
        }
    }

    [Fact]
    public void LeavingAVideoStopsRewindsAndRestoresTheVoice()
    {
        LoadHarbour();
        foreach (int panel in new[] { -1, 0 })
        {
            string page = Open(panel, 1);
            MediaPlayer player = Player(panel);
            Click(kiosk.Find(page + "Play"));
            Click(kiosk.Find(page + "Voice"));
            // Lets playback advance so that the rewind to 0 on Exit can be observed.
            Thread.Sleep(20);
            Click(kiosk.Find(page + "Exit"));
            Assert.Equal((false, 0f, 1f), (player.IsPlaying(), player.GetCurrentTimeMs(), player.GetVolume()));
            Assert.Equal("VoiceOn", kiosk.Find(page + "Voice").GetComponent<Image>().sprite.name);
            // The page path ends in '/', which is trimmed to find the page object itself.
            Assert.False(kiosk.Find(page.TrimEnd('/')).activeSelf);
        }
    }

    [Fact]
    public void SwitchingScreensIsRefusedWhileLoadingAndStopsTheOtherScreen()
    {
        // Publishes only the Boats category, as a single params element.
        Publish("Harbour", Harbour[0]);
        RunUntil(() => g.JsonLoading);
        // Refused while JsonLoading is true, so the single screen stays active.
        Click(kiosk.Find("OneMod/ThreePanels"));
        Assert.Equal((true, true, false), (g.IsOnMod, g.OneMod_Obj.activeSelf, g.ThreeMod_Obj.activeSelf));
        RunUntil(() => !g.JsonLoading);

        // Open switches to the three panels itself because IsOnMod is still true here.
        Click(kiosk.Find(Open(1, 1) + "Play"));
        MediaPlayer panelPlayer = Player(1);
        Assert.Equal((false, false, true), (g.IsOnMod, g.OneMod_Obj.activeSelf, g.ThreeMod_Obj.activeSelf));
        Click(kiosk.Find("ThreeMod/OneScreen"));
        Assert.Equal((true, true, false), (g.IsOnMod, g.OneMod_Obj.activeSelf, g.ThreeMod_Obj.activeSelf));
        Click(kiosk.Find(Open(-1, 2) + "Play"));
        MediaPlayer player = Player(-1);
        // Gives the single-screen player time to advance before switching away.
        Thread.Sleep(50);

        Click(kiosk.Find("OneMod/ThreePanels"));
        Assert.False(g.groupInfo[1].PlayPage.activeSelf);
        Assert.False(panelPlayer.IsPlaying());
        // The stopped panel player must be back within 5 ms of the start.
        Assert.InRange(panelPlayer.GetCurrentTimeMs(), 0, 5);
        Click(kiosk.Find("ThreeMod/OneScreen"));
        Assert.False(g.PlayPage.activeSelf);
        Assert.Equal((false, 0f), (player.IsPlaying(), player.GetCurrentTimeMs()));
    }

    [Fact]
    public void AFailedConnectionIsLoggedAndTheKioskKeepsLoading()
    {
        // With the broker down, the kiosk's connection fails. Its console log line naming the host
        // and port is the signal to stop waiting.
        broker.StopAsync().Wait();
        StringWriter console = new StringWriter();
        Console.SetOut(console);
        try
        {
            RunUntil(() => console.ToString().Contains("MQTT 127.0.0.1:" + port));
        }
        finally
        {
            // Restores a console writer with AutoFlush so output from later tests is still
            // written.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
        Assert.True(g.Loading_Obj.activeSelf);
    }

    /// <summary>Opens a video on the single screen (panel -1) or in a panel; returns its play page's path.</summary>
    string Open(int panel, int video)
    {
        if (panel < 0)
        {
            // Child 0 of a slot is the area that opens its video.
            Click(g._MoviePos_One_Ctrl[0].Video_One[video].GetChild(0).gameObject);
            return "OneMod/PlayPage/";
        }
        // Panels are only reachable in three-panel mode, so switch first if the single screen is
        // active.
        if (g.IsOnMod) Click(kiosk.Find("OneMod/ThreePanels"));
        Click(g.movieVidoe[panel].MovieVidoe[0].MovieVidoe_Rect[video].GetChild(0).gameObject);
        return "ThreeMod/Panel" + panel + "/PlayPage/";
    }

    MediaPlayer Player(int panel) => panel < 0 ? g.mainMovie._mediaPlayer : g.groupInfo[panel].mainPlayer._mediaPlayer;

    void Press(string button, int times)
    {
        for (int i = 0; i < times; i++) Click(kiosk.Find("OneMod/" + button));
    }

    static void Click(GameObject button) => Kiosk.Click(button);

    void AssertHighlighted(List<GameObject> buttons, int chosen)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            // The chosen button must have both the click sprite and the click text colour, and
            // every other button the idle pair.
            Assert.Equal(i == chosen ? g.TextImage_Click : g.TextImage_Idel, buttons[i].GetComponent<Image>().sprite);
            Assert.Equal(i == chosen ? g.TxtColor_Click : g.TxtColor_Idel, buttons[i].GetComponentInChildren<Text>().color);
        }
    }

    static void AssertControls(bool shown, params GameObject[] controls)
    {
        Assert.All(controls, control => Assert.Equal(shown, control.activeSelf));
    }

    static void AssertSize(float width, float height, params GameObject[] areas)
    {
        Assert.All(areas, area =>
        {
            Vector2 size = area.GetComponent<RectTransform>().sizeDelta;
            // Sizes are rounded to whole units so small fractions from layout do not break the
            // comparison.
            Assert.Equal((width, height), (MathF.Round(size.x), MathF.Round(size.y)));
        });
    }

    static string Label(GameObject button) => button.GetComponentInChildren<Text>().text;

    /// <summary>Boats: wide and tall mp4, a .MOV and a picture as its video; People: wide and tall.</summary>
    static readonly (string main, string[] videos)[] Harbour = { ("Boats", new[] { "wide.mp4", "tall.mp4", "upper.MOV", "thumb.png" }), ("People", new[] { "wide.mp4", "tall.mp4" }) };

    void LoadHarbour()
    {
        Load("Harbour", Harbour);
    }

    void Load(string title, params (string main, string[] videos)[] categories)
    {
        Publish(title, categories);
        // Requiring the title as well keeps a still-loading or earlier catalogue from ending the
        // wait.
        RunUntil(() => !g.JsonLoading && g.D_Info?.Title == title);
    }

    void Publish(string title, params (string main, string[] videos)[] categories)
    {
        // Serialized as is, so the property names here are the keys the kiosk reads. Media after
        // the first are titled by category plus index, for example "Boats1", and all share
        // thumb.png as thumbnail.
        var catalogue = new
        {
            Title = title,
            Datas = categories.Select(c => new
            {
                Main = c.main,
                medias = c.videos.Select((video, i) => new { title = i == 0 ? LongTitle : c.main + i, thumbnail = Url("thumb.png"), url = Url(video) }),
            }),
        };
        // A new client for each publish, connected to the test broker.
        IMqttClient client = new MqttClientFactory().CreateMqttClient();
        client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build()).Wait();
        // Retained, so the broker keeps the catalogue for the kiosk's subscription even if it
        // subscribes later. A later retained publish to the topic replaces it.
        client.PublishStringAsync(Topic, JsonSerializer.Serialize(catalogue), retain: true).Wait();
        client.Dispose();
    }

    void RunUntil(Func<bool> done)
    {
        Stopwatch time = Stopwatch.StartNew();
        while (!done())
        {
            // Fails the test instead of hanging when the kiosk never reaches the state.
            Assert.True(time.Elapsed.TotalSeconds < 30, "the kiosk did not get there in 30 s");
            // Each step advances the scene once. The short sleep lets network and player threads
            // progress between steps.
            Engine.Step();
            Thread.Sleep(5);
        }
    }

    static string Url(string file) => "file://" + Path.Combine(Media, file);

    /// <summary>A 1920x1080 and a 1080x1920 one-frame video, the first again as .MOV, and a 320x180 thumbnail.</summary>
    static string MakeMedia()
    {
        // A unique temporary folder, so parallel runs do not share files.
        string folder = Directory.CreateTempSubdirectory("kiosk").FullName;
        foreach ((string file, string size) in new[] { ("wide.mp4", "1920x1080"), ("tall.mp4", "1080x1920"), ("thumb.png", "320x180") })
        {
            // Uses ffmpeg's lavfi colour source to write one frame of the given size. The .png
            // gets a still image.
            Process.Start("ffmpeg", $"-v error -f lavfi -i color=s={size} -frames:v 1 -pix_fmt yuv420p {Path.Combine(folder, file)}").WaitForExit();
        }
        // The .MOV is a byte copy of wide.mp4, so only its extension differs.
        File.Copy(Path.Combine(folder, "wide.mp4"), Path.Combine(folder, "upper.MOV"));
        return folder;
    }
}
