// The example host: does Unity's part for GroupCtrl. It builds the scene, runs frames about 60 a
// second, prints the screen on an empty line and clicks button [n] on a number.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

string host = args.Length > 0 ? args[0] : "127.0.0.1";
int port = args.Length > 1 ? int.Parse(args[1]) : 1883;
string topic = args.Length > 2 ? args[2] : "kiosk/catalogue";
Kiosk kiosk = new Kiosk(host, port, topic);
ConcurrentQueue<string> input = new ConcurrentQueue<string>();
bool ended = false;
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) input.Enqueue(line);
    ended = true;
}) { IsBackground = true }.Start();

List<GameObject> buttons = new List<GameObject>();
while (!ended || !input.IsEmpty)
{
    Engine.Step();
    while (input.TryDequeue(out string line))
    {
        if (line.Trim() == "")
        {
            buttons = kiosk.Screen(Console.Out);
        }
        else if (int.TryParse(line, out int n) && n >= 0 && n < buttons.Count)
        {
            try
            {
                Kiosk.Click(buttons[n]);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        else
        {
            Console.WriteLine("no button [" + line.Trim() + "] on the last screen");
        }
    }
    Thread.Sleep(16);
}
