/*
 * Start connects to the broker and subscribes to topic. MQTTnet's thread stores each payload in
 * json, replacing any unread one. Update, on the main thread, takes it with Interlocked.Exchange,
 * parses it into list and calls GroupCtrl.Startinitialization. A failed connect is only logged;
 * nothing retries.
 */
using MQTTnet;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MqttLib
{
    /// <summary>
    /// 從 MQTT broker 收影片清單 (JSON), 交給 GroupCtrl 載入
    /// </summary>
    public class MqttHelper : MonoBehaviour
    {
        public static MqttHelper instance;
        public string host = "127.0.0.1";
        public int port = 1883;
        public string topic;
        public MqttList list;
        IMqttClient client;
        // The newest payload, written by MQTTnet's thread and taken on the main thread in Update.
        string json;

        async void Start()
        {
            instance = this;
            client = new MqttClientFactory().CreateMqttClient();
            client.ApplicationMessageReceivedAsync += e =>
            {
                // Only the newest payload survives: two arriving during one load leave just the
                // second.
                json = e.ApplicationMessage.ConvertPayloadToString();
                return Task.CompletedTask;
            };
            try
            {
                // Start returns to the engine at this await, so Update may run before the
                // connection is up.
                await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(host, port).Build());
                await client.SubscribeAsync(topic);
            }
            catch (Exception e)
            {
                Debug.Log("MQTT " + host + ":" + port + " " + e.Message);
            }
        }

        void Update()
        {
            // A catalogue that arrives while one is loading waits for it.
            if (!GroupCtrl.instance.JsonLoading && Interlocked.Exchange(ref json, null) is string text)
            {
                // Invalid JSON throws here, and that payload is already gone from json.
                list = JsonUtility.FromJson<MqttList>(text);
                GroupCtrl.instance.Startinitialization();
            }
        }
    }

    [Serializable]
    public class MqttList
    {
        public string Title;
        public List<MqttData> Datas = new List<MqttData>();
    }

    [Serializable]
    public class MqttData
    {
        public string Main;
        public List<MqttMedia> medias = new List<MqttMedia>();
    }

    [Serializable]
    public class MqttMedia
    {
        public string title;
        public string thumbnail;
        public string url;
    }
}
