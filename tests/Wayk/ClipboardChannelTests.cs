/*
 * Tests NowClipboardChannel against the real X clipboard through xclip. Each test opens a Session,
 * which queues every text the peer receives and starts the channel; disposing it stops the
 * channel. Texts must travel both ways, both short and two million characters long. Between
 * OnLeave and OnEnter nothing is exchanged, and Stop must end the worker thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Daldevel.Wayk.Example;
using Daldevel.Wayk.Net;
using Xunit;

namespace Tests.Wayk
{
    // Needs an X display (xvfb-run -a) and xclip; the test is the remote peer, xclip the local client.
    [Collection("X11")]
    public class ClipboardChannelTests
    {
        // larger than the channel's maxDataSize on Xvfb (XExtendedMaxRequestSize / 4, about 1 MiB): goes in INCR steps
        static readonly string Large = string.Concat(Enumerable.Range(0, 2000000).Select(i => (char)('a' + i % 26)));

        // Xvfb resets (and refuses connections a moment) whenever its last client leaves: this one stays
        static ClipboardChannelTests()
        {
            NativeLibX11.XOpenDisplay(IntPtr.Zero);
        }

        sealed class Session : IDisposable
        {
            public readonly Peer Peer = new Peer();
            public readonly BlockingCollection<string> Texts = new BlockingCollection<string>();
            public readonly NowClipboardChannel Channel;

            public Session()
            {
                Peer.Received += Texts.Add;
                Channel = new NowClipboardChannel(Peer.Channel);
                Channel.Start();
            }

            public string Next()
            {
                // Waits up to ten seconds and fails the test rather than blocking forever.
                Assert.True(Texts.TryTake(out string text, 10000), "the peer got no text");
                return text;
            }

            public void Dispose()
            {
                Channel.Stop();
            }
        }

        static string Xclip(string args, string input = null)
        {
            // Only one stream is redirected: input when copying text in, output when reading it
            // back with -o.
            ProcessStartInfo info = new ProcessStartInfo("xclip", "-selection clipboard " + args)
            {
                RedirectStandardInput = input != null,
                RedirectStandardOutput = input == null,
            };
            using (Process xclip = Process.Start(info))
            {
                // Output is read while xclip runs, so a large clipboard cannot fill the pipe and
                // stall the process.
                var output = input == null ? xclip.StandardOutput.ReadToEndAsync() : null;
                if (input != null)
                {
                    xclip.StandardInput.Write(input);
                    xclip.StandardInput.Close();
                }

                // Waits at most ten seconds each for exit and for the read; on timeout the process
                // is killed before the assertion fails.
                bool done = xclip.WaitForExit(10000) && (output == null || output.Wait(10000));
                if (!done)
                {
                    xclip.Kill();
                }

                Assert.True(done, "xclip " + args + " did not end");
                return output?.Result;
            }
        }

        [Theory]
        [InlineData("copied here")]
        [InlineData(null)]
        public void LocalCopyReachesThePeer(string text)
        {
            using (Session session = new Session())
            {
                Xclip("-i", text ?? Large);
                Assert.Equal(text ?? Large, session.Next());
            }
        }

        [Theory]
        [InlineData("offered there")]
        [InlineData(null)]
        public void PeerTextIsPastedLocally(string text)
        {
            using (Session session = new Session())
            {
                session.Peer.Offer(text ?? Large);
                Assert.Equal(text ?? Large, Xclip("-o"));
            }
        }

        [Fact]
        public void UnfocusedRemoteListLeavesClipboardAndEnterReadsLocalChange()
        {
            using (Session session = new Session())
            {
                Xclip("-i", "before");
                Assert.Equal("before", session.Next());

                // After OnLeave, the peer's offer must not replace the local clipboard, and local
                // copies must not reach the peer within half a second.
                session.Channel.OnLeave();
                session.Peer.Offer("remote");
                Assert.Equal("before", Xclip("-o"));
                Xclip("-i", "meanwhile");
                Assert.False(session.Texts.TryTake(out _, 500));

                // On OnEnter the channel picks up the clipboard that changed while it was away and
                // sends it.
                session.Channel.OnEnter();
                Assert.Equal("meanwhile", session.Next());
            }
        }

        [Fact]
        public void StopEndsTheThread()
        {
            Session session = new Session();
            // The private thread field is read by reflection to check the worker's lifetime.
            Thread thread = (Thread)typeof(NowClipboardChannel).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session.Channel);
            Assert.True(thread.IsAlive);

            // Stop must have ended the thread by the time it returns, since IsAlive is checked
            // straight after.
            session.Dispose();
            Assert.False(thread.IsAlive);
        }
    }
}
