using System;
using System.Threading;
using Daldevel.Wayk.Example;
using Daldevel.Wayk.Net;

// offer <text|-> [seconds]: the peer offers the text until Enter or the time limit (default 60 s)
// watch [seconds]: prints each text that a local copy sends to the peer
if (args.Length == 0 || (args[0] != "watch" && (args[0] != "offer" || args.Length < 2)))
{
    Console.Error.WriteLine("usage: offer <text|-> [seconds] | watch [seconds]");
    return 2;
}

bool offer = args[0] == "offer";
int seconds = args.Length > (offer ? 2 : 1) ? int.Parse(args[offer ? 2 : 1]) : 60;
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
new Thread(() => { if (Console.ReadLine() != null) enter.Set(); }) { IsBackground = true }.Start();
enter.Wait(TimeSpan.FromSeconds(seconds));
channel.Stop();
return 0;
