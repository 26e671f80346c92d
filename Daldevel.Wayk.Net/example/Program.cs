using System;
using System.Threading;
using Daldevel.Wayk.Example;
using Daldevel.Wayk.Net;

// offer <text|-> [seconds]: the peer offers the text until Enter or the time limit (default 60 s)
// watch [seconds]: prints each text that a local copy sends to the peer
// While it runs, a line "leave" or "enter" makes the host's focus call; any other line stops it.
bool offer = args.Length > 0 && args[0] == "offer";
int seconds = 60;
if (args.Length == 0 || (args[0] != "watch" && (!offer || args.Length < 2))
    || (args.Length > (offer ? 2 : 1) && !int.TryParse(args[offer ? 2 : 1], out seconds)))
{
    Console.Error.WriteLine("usage: offer <text|-> [seconds] | watch [seconds]");
    return 2;
}

string text = offer ? (args[1] == "-" ? Console.In.ReadToEnd() : args[1]) : null;

Peer peer = new Peer();
peer.Received += Console.WriteLine;
NowClipboardChannel channel = new NowClipboardChannel(peer.Channel);
channel.Start();
if (offer)
{
    peer.Offer(text);
}

ManualResetEventSlim enter = new ManualResetEventSlim();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) == "leave" || line == "enter")
    {
        if (line == "leave") channel.OnLeave(); else channel.OnEnter();
    }
    if (line != null) enter.Set();
}) { IsBackground = true }.Start();
enter.Wait(TimeSpan.FromSeconds(seconds));
channel.Stop();
return 0;
