/*
 * Exercises the Bwireless client end to end against an in-process WifiCamera listening on
 * loopback, and the ImageParse splitter of multipart JPEG streams. Each BWirelessTests instance
 * (xUnit makes one per test) starts a camera on free ports, connects a client to its control,
 * image and key ports, and counts the frames the client raises. Dispose closes the client before
 * stopping the camera. The tests drive the client's calls and check both what they return and what
 * the camera saw, read from the text the camera writes to shown. ImageParseTests feeds byte chunks
 * to Update and collects each frame GotFrame hands out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using BBase;
using BWireless;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>Bwireless against the Wi-Fi camera stand-in and the native stand-ins.</summary>
    public class BWirelessTests : IDisposable
    {
        WifiCamera.WifiCamera camera;
        StringWriter shown = new StringWriter();
        Bwireless bw;
        /// <summary>
        /// Written by the client's GotFrame handler and read by the test thread, which polls them
        /// while the handler keeps running.
        /// </summary>
        int frames, lastLength, lastWidth, lastHeight;

        public BWirelessTests()
        {
            camera = Camera("SN0123456789ABCDEFGHIJ");
            bw = Connect(camera);
            // frames is raised with Interlocked because the test thread reads it in WaitFor loops
            // while frames keep arriving; the other three fields hold only the latest frame.
            bw.GotFrame += (data, length, width, height) => { lastLength = length; lastWidth = width; lastHeight = height; Interlocked.Increment(ref frames); };
        }

        public void Dispose()
        {
            bw.Close();
            camera.Stop();
        }

        WifiCamera.WifiCamera Camera(string sn)
        {
            // Port 0 lets the system pick free ports, which Start writes back, so tests never
            // collide on fixed ports; Output is synchronized because the camera writes from its
            // serving threads while tests read shown.
            WifiCamera.WifiCamera cam = new WifiCamera.WifiCamera("USB Scan", 0x1234, 0x5678, sn) { ControlPort = 0, ImagePort = 0, KeyPort = 0, Output = TextWriter.Synchronized(shown) };
            cam.Start();
            return cam;
        }

        static Bwireless Connect(WifiCamera.WifiCamera cam)
        {
            Bwireless client = new Bwireless { ControlPort = cam.ControlPort, ImagePort = cam.ImagePort, KeyPort = cam.KeyPort };
            // Fails the test at setup unless ConnectToServer reports success.
            Assert.True(client.ConnectToServer().Result);
            return client;
        }

        void Open(int width, int height)
        {
            Assert.True(bw.OpenPreview(new Resolution { Width = width, Height = height }).Result);
        }

        [Fact]
        public void ConnectDisConnectClose_AndARefusedControlLink()
        {
            // Once disconnected, GetDeviceInfo gives null rather than throwing, and OpenPreview
            // reports the missing control link even when given a null resolution.
            Assert.NotNull(bw.GetDeviceInfo());
            Assert.True(bw.DisConnect().Result);
            Assert.Null(bw.GetDeviceInfo());
            Assert.Equal("控制链路未连接！", bw.OpenPreview(null).ErrorMessage);

            // After Stop nothing listens on the old control port, so a new client is refused
            // there.
            int port = camera.ControlPort;
            camera.Stop();
            Bwireless refused = new Bwireless { ControlPort = port, ImagePort = camera.ImagePort };
            Assert.Equal("控制链路连接失败！", refused.ConnectToServer().ErrorMessage);
            refused.Close();
        }

        [Fact]
        public void OpenPreview_DeliversFramesAtTheOpenSize_UntilClosedOrPaused()
        {
            // 100x100 is not in the camera's list, so the camera answers Result 2 and the client
            // puts that code into its message.
            Assert.Equal("打开摄像头失败！错误代码:2", bw.OpenPreview(new Resolution { Width = 100, Height = 100 }).ErrorMessage);
            Open(320, 240);
            Assert.True(TestDir.WaitFor(() => frames >= 2));
            // The length excludes the 8-byte width and height header the camera puts on each
            // frame: 320 * 240 * 3 = 230400 bytes of RGB.
            Assert.Equal(320 * 240 * 3, lastLength);
            Assert.Equal(320, bw.CurrentFrameWidth);
            Assert.Equal(240, lastHeight);
            Assert.True(bw.Framecount >= 2);

            // Clearing TempPause while Pause stays set must not let frames through. The 400 ms
            // wait lets frames already on the way land; the 800 ms that follow span four of the
            // camera's 200 ms sends, and no new frame may arrive in them.
            bw.Pause = true;
            bw.TempPause = true;
            bw.TempPause = false;
            Thread.Sleep(400);
            int held = frames;
            Thread.Sleep(800);
            Assert.Equal(held, frames);
            // With both flags cleared, frames must flow again.
            bw.Pause = false;
            bw.TempPause = false;
            Assert.True(TestDir.WaitFor(() => frames > held));

            // After ClosePreview the camera stops sending, checked the same way as the pause.
            Assert.True(bw.ClosePreview().Result);
            Thread.Sleep(400);
            int closed = frames;
            Thread.Sleep(800);
            Assert.Equal(closed, frames);
        }

        [Fact]
        public void GetDeviceInfo_AndTheShortSerialNumberRule()
        {
            // The fields come from the camera's GetDeviceInfo reply, which carries the values
            // given to Camera above.
            DeviceInfo info = bw.GetDeviceInfo();
            Assert.Equal("USB Scan", info.Name);
            Assert.Equal(0x1234, info.VID);
            Assert.Equal(0x5678, info.PID);
            Assert.Equal("SN0123456789ABCDEFGHIJ", info.SN);

            // A 19-character serial, against 22 above, makes these calls give null instead of a
            // result, even on a connected client.
            WifiCamera.WifiCamera shortSn = Camera("SN0123456789ABCDEFG");
            Bwireless client = Connect(shortSn);
            Assert.Null(client.GetDeviceInfo());
            Assert.Null(client.OpenPreview(null));
            Assert.Null(client.GetDeviceReslist());
            client.Close();
            shortSn.Stop();
        }

        [Fact]
        public void Resolutions_AreFiltered_SavedToTheRegistry_AndSet()
        {
            // The camera offers seven sizes; the client keeps these five in the camera's order and
            // drops 4000x3000 and 3840x2880.
            string[] expected = { "2592*1944", "1920*1080", "1280*720", "640*480", "320*240" };
            Assert.Equal(expected, bw.GetDeviceReslist().Select(r => r.Width + "*" + r.Height));
            Assert.Equal(expected, bw.GetDeviceReslist("教室WiFi").Select(r => r.Width + "*" + r.Height));
            // Given a name, GetDeviceReslist also stores the list under the current user's key as
            // one value joined with '&', e.g. "2592*1944&1920*1080&..."; the value is deleted
            // afterwards so later runs start clean.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO\BWireless", true))
            {
                Assert.Equal(string.Join("&", expected), key.GetValue("教室WiFi"));
                key.DeleteValue("教室WiFi");
            }

            // 640x480 is in the camera's list; 1024x768 is not, so the camera answers Result 2 and
            // the client reports failure.
            Assert.True(bw.SetDeviceRes(new Resolution { Width = 640, Height = 480 }).Result);
            Assert.Equal("设置摄像头分辨率失败！", bw.SetDeviceRes(new Resolution { Width = 1024, Height = 768 }).ErrorMessage);
        }

        [Fact]
        public void VideoProperties_AreReadAndSetWithinRange()
        {
            // Expected values are the camera's starting table: brightness max 100, saturation
            // default 60.
            Assert.True(bw.GetVideoProp("brightness").Result);
            Assert.Equal(100, bw.GetVideoProp_Brightness().max);
            Assert.Equal(60, bw.GetVideoProp_Saturation().Default);
            Assert.True(bw.SetVideoProp("contrast", 70).Result);
            Assert.Equal(70, bw.GetVideoProp_Contrast().value);
            // 101 is past contrast's max of 100, so the camera answers Result 3 without storing
            // it, and the value read back stays 70.
            Assert.Equal("设置属性contrast出错！", bw.SetVideoProp("contrast", 101).ErrorMessage);
            Assert.Equal(70, bw.GetVideoProp_Contrast().value);
        }

        [Fact]
        public void Maintenance_ReOpenStreamResetErrorCodeHeartBeatAndLog()
        {
            Assert.True(bw.ReOpenStream().Result);
            // hue isn't in the camera's table, so its Result 3 becomes the stored error code; the
            // KeepAlive that follows is answered with Result 0, which overwrites it.
            bw.SetVideoProp("hue", 1);
            Assert.Equal(3, bw.GetDeviceErrorCode());
            Assert.True(bw.SentHeartBeatMsg().Result);
            Assert.Equal(0, bw.GetDeviceErrorCode());
            // Two KeepAlive requests reach the camera, one from each heartbeat call, so the count
            // below is 2.
            bw.SentHeartBeatMsgWithOutBack();
            Assert.True(bw.OpenLog(1).Result);
            Assert.True(bw.CloseLog().Result);
            // Polled, because the camera logs each request on its serving thread, which may lag
            // behind the client's return.
            Assert.True(TestDir.WaitFor(() => shown.ToString().Contains("\"RemoteLogIP\":\"OFF\"")));
            Assert.Equal(2, Occurrences(shown.ToString(), "KeepAlive"));
            Assert.Contains("\"Debug\":1}", shown.ToString());

            // ResetDevice must have raised ServerConnectClosed by the time it returns, and the
            // client must still be able to run ReOpenStream afterwards.
            int closed = 0;
            bw.ServerConnectClosed += () => Interlocked.Increment(ref closed);
            Assert.True(bw.ResetDevice().Result);
            Assert.True(closed >= 1);
            Assert.True(bw.ReOpenStream().Result);
        }

        static int Occurrences(string text, string word)
        {
            // Counts non-overlapping matches: "xKeepAliveyKeepAlive" splits into three pieces,
            // giving 2.
            return text.Split(new[] { word }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void KeyPresses_ReachTheHandler_ButTheFirstAfterOpenPreviewIsDropped()
        {
            // BlockingCollection lets the test wait for a key that is raised on another thread.
            BlockingCollection<string> keys = new BlockingCollection<string>();
            bw.OnKeyPressedHandle += key => keys.Add(key);
            Open(320, 240);
            // KEY1, the first press after OpenPreview, must never reach the handler; KEY2 follows
            // 300 ms later.
            camera.Press("KEY1");
            Thread.Sleep(300);
            camera.Press("KEY2");
            string got;
            Assert.True(keys.TryTake(out got, 5000));
            Assert.Equal("KEY2", got);
            // Nothing may follow KEY2, which shows KEY1 was dropped rather than delivered late.
            Assert.Empty(keys);
        }

        [Fact]
        public void Watchdog_AsksForAReopenWhenFramesStop()
        {
            int reopen = 0;
            bw.RemoteReOpenDevice += () => Interlocked.Increment(ref reopen);
            Open(320, 240);
            Assert.True(TestDir.WaitFor(() => frames >= 1));
            // While frames flow, two seconds must pass without a reopen request.
            Thread.Sleep(2000);
            Assert.Equal(0, reopen);
            // Closing every connection stops the frames; the client must then raise
            // RemoteReOpenDevice within 12 seconds.
            camera.DropConnections();
            Assert.True(TestDir.WaitFor(() => reopen > 0, 12000));
        }

        [Fact]
        public void PaperAndBookPasses_EndAfter15And12Frames()
        {
            // The handlers are static events, so the finally block removes them; if left attached
            // they would stay on for later tests.
            List<LibProcessWifiInterface.SPoint> paper = new List<LibProcessWifiInterface.SPoint>();
            List<LibProcessWifiInterface.SPoint> book = new List<LibProcessWifiInterface.SPoint>();
            int[] paperEnd = null, bookEnd = null;
            Bwireless.HandlePaperImagePointDelegate onPaper = p => paper.Add(p);
            Bwireless.HandlePaperPointEndDelegate onPaperEnd = (buf, w, h, size) => paperEnd = new[] { w, h, size, Marshal.ReadByte(buf) };
            Bwireless.HandleBookImagePointDelegate onBook = (p1, p2) => book.Add(p2);
            Bwireless.HandleBookPointEndDelegate onBookEnd = (b1, w1, h1, s1, b2, w2, h2, s2) => bookEnd = new[] { w1, h1, w2, h2 };
            Bwireless.HandlePaperImagePoint += onPaper;
            Bwireless.HandlePaperPointEnd += onPaperEnd;
            Bwireless.HandleBookImagePoint += onBook;
            Bwireless.HandleBookPointEnd += onBookEnd;
            try
            {
                Open(320, 240);
                // Setting the flag starts a paper pass; the client must have cleared it by the
                // time the end callback has run.
                bw.CutsPointEnable = true;
                Assert.True(TestDir.WaitFor(() => paperEnd != null));
                Assert.False(bw.CutsPointEnable);
                Assert.Equal(15, paper.Count);
                // The camera's page covers x 80..239 and y 60..179 of a 320x240 frame: 320/4 = 80
                // and 80 + 160 - 1 = 239, 240/4 = 60 and 60 + 120 - 1 = 179.
                Assert.Equal(new[] { 80, 60, 239, 179 }, new[] { paper[0].i_Left_x, paper[0].i_Left_y, paper[0].i_Right_x, paper[0].i_Right_y });
                // The end buffer holds the 160x120 page, 57600 bytes, and its first byte is the
                // page brightness 230.
                Assert.Equal(new[] { 160, 120, 160 * 120 * 3, 230 }, paperEnd);

                // The book pass reports a second point starting at x 160, the page's middle, and
                // ends with two 80x120 halves; the paper count stays 15, so this pass doesn't feed
                // the paper handler.
                bw.BookCutsPointEnable = true;
                Assert.True(TestDir.WaitFor(() => bookEnd != null));
                Assert.False(bw.BookCutsPointEnable);
                Assert.Equal(12, book.Count);
                Assert.Equal(160, book[0].i_Left_x);
                Assert.Equal(new[] { 80, 120, 80, 120 }, bookEnd);
                Assert.Equal(15, paper.Count);
            }
            finally
            {
                Bwireless.HandlePaperImagePoint -= onPaper;
                Bwireless.HandlePaperPointEnd -= onPaperEnd;
                Bwireless.HandleBookImagePoint -= onBook;
                Bwireless.HandleBookPointEnd -= onBookEnd;
            }

            // Six bytes passed through AutoAddStrote with these arguments must arrive unchanged in
            // dst.
            IntPtr src = Marshal.AllocHGlobal(6), dst = Marshal.AllocHGlobal(6);
            Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, src, 6);
            Bwireless.ALRAVO_Camctl_AutoAddStrote(2, 1, 6, src, dst);
            byte[] copied = new byte[6];
            Marshal.Copy(dst, copied, 0, 6);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, copied);
            Marshal.FreeHGlobal(src);
            Marshal.FreeHGlobal(dst);
        }
    }

    public class ImageParseTests
    {
        /// <summary>
        /// Each part on the stream starts with this content-type header and ends with this boundary
        /// line.
        /// </summary>
        static readonly byte[] head = Encoding.Default.GetBytes("Content-type: image/jpeg\n\n");
        static readonly byte[] boundary = Encoding.Default.GetBytes("\n--arflebarfle\n");

        static byte[] Frame(char first)
        {
            // 1508 bytes: a JPEG start-of-image and APP0 marker (0xFF 0xD8 0xFF 0xE0), then
            // letters cycling from first through 26, so no other 0xFF byte appears.
            byte[] frame = new byte[1508];
            new byte[] { 0xff, 0xd8, 0xff, 0xe0, 0x00, 0x21, 0x41, 0x56 }.CopyTo(frame, 0);
            for (int i = 8; i < frame.Length; i++) frame[i] = (byte)(first + i % 26);
            return frame;
        }

        static List<byte[]> Parse(out ImageParse parse)
        {
            List<byte[]> got = new List<byte[]>();
            parse = new ImageParse();
            // Copies only size bytes, since the buffer GotFrame hands out may be longer than the
            // frame.
            parse.GotFrame += (buffer, size) => got.Add(buffer.Take(size).ToArray());
            return got;
        }

        [Fact]
        public void Update_JoinsAFrameSplitOverChunks()
        {
            byte[] frame = Frame('a');
            ImageParse parse;
            List<byte[]> got = Parse(out parse);
            // The frame arrives as head plus 600 bytes, then 600 more, then the last 308 with the
            // boundary; GotFrame may fire only at the boundary, with head and boundary stripped.
            parse.Update(head.Concat(frame.Take(600)).ToArray(), head.Length + 600);
            parse.Update(frame.Skip(600).Take(600).ToArray(), 600);
            Assert.Empty(got);
            parse.Update(frame.Skip(1200).Concat(boundary).ToArray(), frame.Length - 1200 + boundary.Length);
            Assert.Single(got);
            Assert.Equal(frame, got[0]);
        }

        [Fact]
        public void Update_KeepsAChunkStartingWithTheHeader_AndIgnoresBytesPastTheLength()
        {
            byte[] first = Frame('a'), second = Frame('A');
            ImageParse parse;
            List<byte[]> got = Parse(out parse);
            // This first part has no content-type line, only the frame's own bytes, and must still
            // be collected.
            parse.Update(first.Take(600).ToArray(), 600);
            parse.Update(first.Skip(600).Concat(boundary).ToArray(), first.Length - 600 + boundary.Length);
            Assert.Single(got);
            Assert.Equal(first, got[0]);

            // One receive buffer reused: a whole part, then shorter reads that leave its tail behind.
            byte[] buffer = new byte[4096];
            // head is 26 bytes and boundary 15, so the part is 1549 bytes; the next two writes are
            // 626 and 923 bytes, leaving stale bytes from earlier writes past their lengths.
            byte[] part = head.Concat(first).Concat(boundary).ToArray();
            part.CopyTo(buffer, 0);
            parse.Update(buffer, part.Length);
            head.Concat(second.Take(600)).ToArray().CopyTo(buffer, 0);
            parse.Update(buffer, head.Length + 600);
            second.Skip(600).Concat(boundary).ToArray().CopyTo(buffer, 0);
            parse.Update(buffer, second.Length - 600 + boundary.Length);
            Assert.Equal(3, got.Count);
            Assert.Equal(first, got[1]);
            Assert.Equal(second, got[2]);
        }
    }
}
