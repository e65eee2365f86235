using MQTTnet;
using MQTTnet.Server;
using System;
using System.Diagnostics;
using System.IO;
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
    const string Topic = "test/catalogue";
    const string LongTitle = "Sunrise_over_the_harbour";
    static readonly string Media = MakeMedia();
    readonly MqttServer broker;
    readonly int port;
    readonly Kiosk kiosk;
    readonly GroupCtrl g;

    public KioskTests()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(port).Build());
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
        Assert.Equal(new float[] { -910, 0, 910, 1820 }, g._MoviePos_One_Ctrl[0].Video_One.Select(r => r.anchoredPosition.x));
        Transform caption = g._MoviePos_One_Ctrl[0].Video_One[0].GetChild(1);
        Assert.Equal("Sunrise_over", caption.GetChild(1).GetComponent<Text>().text);
        Assert.Equal("_the_harbour", caption.GetChild(0).GetComponent<Text>().text);
        for (int n = 0; n < 3; n++)
        {
            Assert.Equal(new[] { "Boats", "People" }, g.mainButtonGroup[n]._button.Select(Label));
            Assert.Equal(6, g.AVProMediaGroup[n].childCount);
            Assert.Equal(Url("upper.MOV"), g._avproClass[n].avproGroup[0]._media[2].m_VideoPath);
            Assert.Equal(Url("tall.mp4"), g._avproClass[n].avproGroup[1]._media[1].m_VideoPath);
            Assert.Equal(1760, g.MovieGroup[n].sizeDelta.y);
            Assert.Equal(655, g.SR_Snap[n].Y_up_limint);
            Assert.Equal(-655, g.SR_Snap[n].Y_down_limint);
        }
        Assert.Equal(g.MainTitle_One.preferredWidth + 100, M_MainTitle_Ctrl.instance.TitleBG[0].sizeDelta.x);
        Assert.Equal(120, M_MainTitle_Ctrl.instance.TitleBG[0].sizeDelta.y);
    }

    static string Label(GameObject button) => button.GetComponentInChildren<Text>().text;

    /// <summary>Boats: wide and tall mp4, a .MOV and a picture as its video; People: wide and tall.</summary>
    void LoadHarbour()
    {
        Load("Harbour", ("Boats", new[] { "wide.mp4", "tall.mp4", "upper.MOV", "thumb.png" }), ("People", new[] { "wide.mp4", "tall.mp4" }));
    }

    void Load(string title, params (string main, string[] videos)[] categories)
    {
        Publish(title, categories);
        RunUntil(() => !g.JsonLoading && g.D_Info?.Title == title);
    }

    void Publish(string title, params (string main, string[] videos)[] categories)
    {
        var catalogue = new
        {
            Title = title,
            Datas = categories.Select(c => new
            {
                Main = c.main,
                medias = c.videos.Select((video, i) => new { title = i == 0 ? LongTitle : c.main + i, thumbnail = Url("thumb.png"), url = Url(video) }),
            }),
        };
        IMqttClient client = new MqttClientFactory().CreateMqttClient();
        client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build()).Wait();
        client.PublishStringAsync(Topic, JsonSerializer.Serialize(catalogue), retain: true).Wait();
        client.Dispose();
    }

    void RunUntil(Func<bool> done)
    {
        Stopwatch time = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(time.Elapsed.TotalSeconds < 30, "the kiosk did not get there in 30 s");
            Engine.Step();
            Thread.Sleep(5);
        }
    }

    static string Url(string file) => "file://" + Path.Combine(Media, file);

    /// <summary>A 1920x1080 and a 1080x1920 one-frame video, the first again as .MOV, and a 320x180 thumbnail.</summary>
    static string MakeMedia()
    {
        string folder = Directory.CreateTempSubdirectory("kiosk").FullName;
        foreach ((string file, string size) in new[] { ("wide.mp4", "1920x1080"), ("tall.mp4", "1080x1920"), ("thumb.png", "320x180") })
        {
            Process.Start("ffmpeg", $"-v error -f lavfi -i color=s={size} -frames:v 1 -pix_fmt yuv420p {Path.Combine(folder, file)}").WaitForExit();
        }
        File.Copy(Path.Combine(folder, "wide.mp4"), Path.Combine(folder, "upper.MOV"));
        return folder;
    }
}
