/*
 * Drives Cu950Controller end to end over loopback TCP: each test starts the controller, connects a
 * Panel that writes STX/ETX framed text, and checks the events raised and the frames written back.
 * Every handler turns its args into a one-line string in a blocking queue, so events are asserted
 * in arrival order through Next, which waits with a timeout. Panel collects the library's frames
 * the same way on its own thread. Dispose stops the controller and closes the panel after each
 * test, so the next test finds port 7001 free.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ASM970.Lib.Cu950;
using Xunit;

// The library listens on the fixed port 7001, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASM970.Lib.Cu950.Tests
{
    public class Cu950ControllerTests : IDisposable
    {
        /// <summary>
        /// Frames the library writes: Blank follows a connection and a cleared number entry,
        /// LedsOff is what a fresh panel ends on, and LedsHold is what appears after AI+ turns the
        /// shuttle hold on.
        /// </summary>
        private const string Blank = "b                    000000";
        private const string LedsOff = "c000000000000";
        private const string LedsHold = "c030000000000";

        private readonly Cu950Controller _controller = new Cu950Controller();
        /// <summary>
        /// Strings are compared whole, so the Inside/Outside thread value is part of every
        /// assertion.
        /// </summary>
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        /// <summary>
        /// Kept in a field so HeldKeyRepeatsOnLinkCode can unsubscribe this exact delegate.
        /// </summary>
        private readonly EventHandler<Cu950KeyEventArgs> _keyUp;
        private Panel _panel;

        /// <summary>
        /// Handlers are subscribed here, before any test calls Start, so the first events of a
        /// connection are captured.
        /// </summary>
        public Cu950ControllerTests()
        {
            // The tests block pool threads while they wait, and the library's 10 ms timer runs on
            // the pool: enough threads keep its ticks on time.
            ThreadPool.SetMinThreads(8, 8);
            _controller.KeyDownEX += (s, e) => _events.Add($"Down {e.Code} {e.Number} {e.Thread}");
            _keyUp = (s, e) => _events.Add($"Up {e.Code} {e.Number} {e.Thread}");
            _controller.KeyUpEX += _keyUp;
            _controller.KeyPressEX += (s, e) => _events.Add($"Press {e.Code} {e.Number} {e.Thread}");
            _controller.JoystickMove += (s, e) => _events.Add($"Move {e.Pan} {e.Tilt} {e.Zoom} {e.Direct} {e.Thread}");
            _controller.Error += (s, e) => _events.Add($"Error {e.Error} {e.Thread}");
        }

        public void Dispose()
        {
            // Stop's result is ignored, so tests that already stopped, or never started, still
            // clean up.
            _controller.Stop();
            _controller.Dispose();
            // _panel is null when a test never connected one.
            _panel?.Dispose();
        }

        /// <summary>The next event, or "none" after 3 s.</summary>
        private string Next(int timeout = 3000)
        {
            // On timeout "none" is returned, which makes Assert.Equal fail with a readable value
            // instead of throwing.
            return _events.TryTake(out string e, timeout) ? e : "none";
        }

        /// <summary>Sends the frames, then a marker key: the marker is the next event when the frames raise none.</summary>
        private void AssertNothingFrom(params string[] frames)
        {
            // Frames are read and events queued in order, so any event these frames raised would
            // be taken before the marker's BackJump and fail the assertion.
            _panel.Send(frames);
            _panel.Send("AG+");
            Assert.Equal("Press BackJump 0 Inside", Next());
        }

        private void StartWithPanel()
        {
            Assert.True(_controller.Start());
            _panel = new Panel();
            _panel.WaitFor(LedsOff);
        }

        [Fact]
        public void StartAndStop()
        {
            // Start and Stop each succeed once; a repeated call returns false.
            Assert.True(_controller.Start());
            Assert.False(_controller.Start());
            Assert.True(_controller.Stop());
            Assert.False(_controller.Stop());

            TcpListener other = new TcpListener(IPAddress.Any, 7001);
            other.Start();
            try
            {
                // With another listener on 7001, Start fails and reports PortRepeatError on the
                // caller's thread, hence Outside.
                Assert.False(_controller.Start());
                Assert.Equal("Error PortRepeatError Outside", Next());
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void ConnectingPanelGetsTitleNumberAndLeds()
        {
            Assert.True(_controller.Start());
            _panel = new Panel();
            // On connect the library sends a frame starting with "a", then Blank, then LedsOff, in
            // that order.
            Assert.StartsWith("a", _panel.NextFrame());
            Assert.Equal(Blank, _panel.NextFrame());
            Assert.Equal(LedsOff, _panel.NextFrame());

            // A panel that drops is let go at once: its held key is released when the next connects.
            _panel.Send("Ap+");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            _panel.Dispose();
            _panel = new Panel();
            Assert.Equal("Up IrisClose 0 Inside", Next());
            _panel.WaitFor(LedsOff);
        }

        [Fact]
        public void PushSwitchesAndShift()
        {
            StartWithPanel();
            _panel.Send("AD+");
            Assert.Equal("Press PresetCall 0 Inside", Next());
            // AM held acts as shift: AK+ gives Pause while AM is down and Play after AM-, matching
            // the enum's PLAY with shift.
            _panel.Send("AM+", "AK+");
            Assert.Equal("Press Pause 0 Inside", Next());
            _panel.Send("AM-", "AK+");
            Assert.Equal("Press Play 0 Inside", Next());
            // Releases of push switches raise no event here.
            AssertNothingFrom("AK-", "AD-");

            // A frame split over two segments.
            _panel.SendRaw("\u0002A");
            // The pause makes it likely the two halves arrive in separate reads, so the controller
            // must keep the partial frame between them.
            Thread.Sleep(100);
            _panel.SendRaw("D+\u0003");
            Assert.Equal("Press PresetCall 0 Inside", Next());
        }

        [Fact]
        public void HeldKeyRepeatsOnLinkCode()
        {
            StartWithPanel();
            _panel.Send("Ap+");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            // Each link code repeats KeyDownEX for a push switch still held; after its release the
            // link code raises nothing.
            _panel.Send("@CU650");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            _panel.Send("Ap-");
            Assert.Equal("Up IrisClose 0 Inside", Next());
            AssertNothingFrom("@CU650");

            // With no KeyUpEX handler the release still ends the repeat.
            _controller.KeyUpEX -= _keyUp;
            _panel.Send("Ap+");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            _panel.Send("Ap-");
            AssertNothingFrom("@CU650");
        }

        [Fact]
        public void NumberEntry()
        {
            StartWithPanel();
            // Digit keys build a number that the panel shows in the "b" frame; PresetCall carries
            // it as Number and the display returns to Blank.
            _panel.Send("A1+", "A1-", "A2+", "A2-");
            _panel.WaitFor("b12                  000000");
            _panel.Send("AD+");
            Assert.Equal("Press PresetCall 12 Inside", Next());
            _panel.WaitFor(Blank);

            // AN+ after a digit empties the entry, so the next PresetCall carries 0.
            _panel.Send("A3+", "A3-", "AN+");
            _panel.WaitFor("b3                   000000");
            _panel.WaitFor(Blank);
            _panel.Send("AD+");
            Assert.Equal("Press PresetCall 0 Inside", Next());
        }

        [Fact]
        public void Joystick()
        {
            StartWithPanel();
            _panel.Send("Bh1A057");
            Assert.Equal("Move -26 -5 -3 h Inside", Next());
            _panel.Send("@CU650");
            // An off-centre joystick is repeated on each link code; the all-zero frame centres it
            // and stops the repeats.
            Assert.Equal("Move -26 -5 -3 h Inside", Next());
            _panel.Send("B@00000");
            Assert.Equal("Move 0 0 0 @ Inside", Next());
            AssertNothingFrom("@CU650");
        }

        [Fact]
        public void JogDialAndShuttleHold()
        {
            StartWithPanel();
            // Without the hold the jog steps give NextImage and PreviousImage; with it the same
            // frames give Skip and BackSkip.
            _panel.Send("C1", "C2");
            Assert.Equal("Press NextImage 0 Inside", Next());
            Assert.Equal("Press PreviousImage 0 Inside", Next());

            _panel.Send("AI+");
            _panel.WaitFor(LedsHold);
            _panel.Send("C1", "C2");
            Assert.Equal("Press Skip 0 Inside", Next());
            Assert.Equal("Press BackSkip 0 Inside", Next());

            // AI+ toggles the hold, so a second AI+ turns it off again and the panel gets LedsOff.
            _panel.Send("AI-", "AI+");
            _panel.WaitFor(LedsOff);

            // Stop with the hold on, after the panel has reset the connection.
            _panel.Send("AI+");
            _panel.WaitFor(LedsHold);
            // The reset reaches the library as a broken connection, and Stop must still return
            // true.
            _panel.Reset();
            Assert.True(_controller.Stop());
        }

        [Fact]
        public void Shuttle()
        {
            StartWithPanel();
            // Without the hold each position and each return to centre raises one press; the
            // centre press depends on the direction left, Foward1 or Rewind1.
            _panel.Send("C03", "C00", "C14", "C00");
            Assert.Equal("Press Foward4 0 Inside", Next());
            Assert.Equal("Press Foward1 0 Inside", Next());
            Assert.Equal("Press Rewind5 0 Inside", Next());
            Assert.Equal("Press Rewind1 0 Inside", Next());

            _panel.Send("AI+", "C03");
            Assert.Equal("Press Foward4 0 Inside", Next());
            // With the hold on, the return to centre is dropped; turning the hold off with AI+
            // then raises the Foward1 held back.
            AssertNothingFrom("C00");
            _panel.Send("AI+");
            Assert.Equal("Press Foward1 0 Inside", Next());
        }

        [Fact]
        public void LinkSupervisionClosesSilentPanel()
        {
            StartWithPanel();
            _panel.Send("Ap+");
            Assert.Equal("Down IrisClose 0 Inside", Next());

            // No link code for 10 s: the connection is closed and the held key let go.
            Assert.Equal("Up IrisClose 0 Inside", Next(13000));
            Assert.True(_panel.WaitClosed(3000));

            _panel.Dispose();
            // After the supervision close, a new panel can connect and get the usual greeting.
            _panel = new Panel();
            _panel.WaitFor(LedsOff);
        }

        [Fact]
        public void ClearReleasesHeldKeyAndJoystick()
        {
            StartWithPanel();
            _panel.Send("Ap+", "Bh1A057");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            Assert.Equal("Move -26 -5 -3 h Inside", Next());

            // Clear runs on the test thread, so its release events carry Outside.
            _controller.Clear();
            Assert.Equal("Up IrisClose 0 Outside", Next());
            Assert.Equal("Move 0 0 0 @ Outside", Next());
        }

        [Fact]
        public void Intervals()
        {
            // Intervals are set before Start; 0, the default, turns each behaviour off.
            _controller.PushSwitchInterval = 200;
            _controller.JoystickInterval = 200;
            _controller.ShuttlingInterval = 200;
            _controller.JogDialInterval = 300;
            StartWithPanel();

            _panel.Send("Ap+");
            Assert.Equal("Down IrisClose 0 Inside", Next());
            // With PushSwitchInterval 200 the held key is released by the timer with no Ap- frame.
            Assert.Equal("Up IrisClose 0 Inside", Next());

            _panel.Send("Bh1A057");
            Assert.Equal("Move -26 -5 -3 h Inside", Next());
            Assert.Equal("Move 0 0 0 @ Inside", Next());

            // Held for 500 ms, the speed is sent at once and repeated every 200 ms.
            _panel.Send("C03");
            Thread.Sleep(500);
            _panel.Send("C00");
            int speeds = 0;
            string e;
            while ((e = Next()) == "Press Foward4 0 Inside")
            {
                speeds++;
            }
            Assert.Equal("Press Foward1 0 Inside", e);
            // One press at once plus repeats near 200 and 400 ms gives 3; the range allows for
            // timer jitter.
            Assert.InRange(speeds, 2, 4);

            // Within the 300 ms JogDialInterval the second step in each direction is dropped; the
            // two directions are tracked apart, so one C2 still passes.
            _panel.Send("C1", "C1", "C2", "C2");
            Assert.Equal("Press NextImage 0 Inside", Next());
            Assert.Equal("Press PreviousImage 0 Inside", Next());
            // With no frames, only the marker is sent, proving the dropped steps raised nothing
            // late.
            AssertNothingFrom();
            // After 400 ms, past the 300 ms interval, the same direction passes again.
            Thread.Sleep(400);
            _panel.Send("C1");
            Assert.Equal("Press NextImage 0 Inside", Next());
        }

        [Fact]
        public void StopIsRefusedOnTheReaderThread()
        {
            bool? stopped = null;
            // ??= makes only the first KeyPressEX call Stop, and that call runs on the reader
            // thread.
            _controller.KeyPressEX += (s, e) => stopped ??= _controller.Stop();
            StartWithPanel();

            _panel.Send("AG+");
            Assert.Equal("Press BackJump 0 Inside", Next());
            _panel.Send("AD+");
            Assert.Equal("Press PresetCall 0 Inside", Next());
            // Stop was refused there, yet the controller kept running, since AD+ still raised
            // PresetCall.
            Assert.False(stopped);
            Assert.True(_controller.Stop());
        }

        /// <summary>
        /// The panel's side of the link: a TcpClient on loopback that writes STX…ETX frames and
        /// collects the frames that the library writes back.
        /// </summary>
        private sealed class Panel : IDisposable
        {
            private readonly TcpClient _client = new TcpClient();
            private readonly BlockingCollection<string> _frames = new BlockingCollection<string>();
            private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();

            public Panel()
            {
                // Connect is synchronous, so the controller must already be listening.
                _client.Connect(IPAddress.Loopback, 7001);
                // A background thread lets the test process exit even if the stream is never
                // closed.
                new Thread(ReadFrames) { IsBackground = true }.Start();
            }

            public void Send(params string[] frames)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string frame in frames)
                {
                    // All frames go out in one write, so the controller must split several frames
                    // out of one segment.
                    sb.Append('\x02').Append(frame).Append('\x03');
                }
                SendRaw(sb.ToString());
            }

            public void SendRaw(string text)
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                _client.GetStream().Write(data, 0, data.Length);
            }

            public string NextFrame()
            {
                return _frames.TryTake(out string frame, 3000) ? frame : "none";
            }

            /// <summary>Reads frames until this one comes; fails after 3 s.</summary>
            public void WaitFor(string expected)
            {
                string frame;
                do
                {
                    frame = NextFrame();
                    // The 3 s limit applies to each frame, not to the whole wait.
                    Assert.NotEqual("none", frame);
                }
                while (frame != expected);
            }

            public bool WaitClosed(int timeout)
            {
                return _closed.Wait(timeout);
            }

            public void Dispose()
            {
                _client.Close();
            }

            /// <summary>Closes with a reset instead of an orderly close.</summary>
            public void Reset()
            {
                // A linger of zero makes Close reset the connection rather than close it in order.
                _client.LingerState = new LingerOption(true, 0);
                _client.Close();
            }

            private void ReadFrames()
            {
                // Bytes outside STX…ETX are ignored, and a second STX drops any partial frame.
                StringBuilder frame = null;
                try
                {
                    NetworkStream stream = _client.GetStream();
                    int b;
                    while ((b = stream.ReadByte()) != -1)
                    {
                        if (b == 2)
                        {
                            frame = new StringBuilder();
                        }
                        else if (b == 3 && frame != null)
                        {
                            _frames.Add(frame.ToString());
                            frame = null;
                        }
                        else if (frame != null)
                        {
                            frame.Append((char)b);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Set after end of stream or after a read error alike, so WaitClosed covers both
                // an orderly close and a reset.
                _closed.Set();
            }
        }
    }
}
