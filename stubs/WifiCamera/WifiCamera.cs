// Stand-in for the Wi-Fi document camera, a device that can't be had here. It listens on a control
// port (one JSON request in, one JSON reply out), an image port (while a preview is open, frames of
// a bright page on a dark background: width and height as 32-bit little-endian integers, then
// width*height*3 bytes of RGB) and a key port (one {"Key": ..., "Name": ...} message per press).
// Run as a program, each line typed on its standard input is a press; a test may host it and call Press.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WifiCamera
{
    public class WifiCamera
    {
        public string Name, SN;
        public int VID, PID;
        /// <summary>0 takes a free port; after Start each holds the port listened on.</summary>
        public int ControlPort = 18081, ImagePort = 18080, KeyPort = 18082;
        /// <summary>Where the requests and the remote-log commands are shown.</summary>
        public TextWriter Output = Console.Out;
        public List<int[]> Resolutions = new List<int[]> { new[] { 2592, 1944 }, new[] { 1920, 1080 }, new[] { 1280, 720 }, new[] { 640, 480 }, new[] { 320, 240 }, new[] { 4000, 3000 }, new[] { 3840, 2880 } };
        // min, max, step, default, value
        Dictionary<string, int[]> props = new Dictionary<string, int[]> { { "brightness", new[] { 0, 100, 1, 50, 50 } }, { "contrast", new[] { 0, 100, 1, 50, 50 } }, { "saturation", new[] { 0, 100, 1, 60, 60 } } };
        List<TcpListener> listeners = new List<TcpListener>();
        List<TcpClient> images = new List<TcpClient>(), keys = new List<TcpClient>(), all = new List<TcpClient>();
        volatile bool running, previewing;
        int width, height, errorCode;
        readonly object sizeLock = new object();

        public WifiCamera(string name, int vid, int pid, string sn)
        {
            Name = name; VID = vid; PID = pid; SN = sn;
        }

        public void Start()
        {
            running = true;
            ControlPort = Listen(ControlPort, null);
            ImagePort = Listen(ImagePort, images);
            KeyPort = Listen(KeyPort, keys);
            new Thread(SendFrames) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = false;
            foreach (TcpListener listener in listeners) listener.Stop();
            DropConnections();
        }

        public void Press(string key)
        {
            Send(keys, Encoding.Default.GetBytes(new JObject { ["Key"] = key, ["Name"] = Name }.ToString(Formatting.None)));
        }

        /// <summary>Closes every connection; the ports go on listening.</summary>
        public void DropConnections()
        {
            previewing = false;
            lock (all)
            {
                foreach (TcpClient client in all) client.Close();
                all.Clear(); images.Clear(); keys.Clear();
            }
        }

        int Listen(int port, List<TcpClient> link)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (running)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        client.SendTimeout = 5000;
                        lock (all) { all.Add(client); if (link != null) link.Add(client); }
                        if (link == null) new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                JsonTextReader reader = new JsonTextReader(new StreamReader(stream, Encoding.Default)) { SupportMultipleContent = true };
                while (reader.Read())
                {
                    JObject reply = Answer(JObject.Load(reader));
                    if (reply == null) continue;
                    byte[] data = Encoding.Default.GetBytes(reply.ToString(Formatting.None));
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception) { }
            client.Close();
        }

        JObject Answer(JObject request)
        {
            string method = (string)request["Method"];
            if (method == null)
            {
                Output.WriteLine("remote log: " + request.ToString(Formatting.None));
                return null;
            }
            Output.WriteLine("<- " + request.ToString(Formatting.None));
            JObject reply = new JObject { ["Method"] = method, ["Name"] = Name };
            int result = 0;
            int[] prop;
            switch (method)
            {
                case "OpenPreview":
                case "SetDeviceRes":
                    int w = (int)request["Width"], h = (int)request["Height"];
                    if (!Resolutions.Any(r => r[0] == w && r[1] == h)) { result = 2; break; }
                    lock (sizeLock) { width = w; height = h; }
                    if (method == "OpenPreview") previewing = true;
                    break;
                case "ClosePreview":
                    previewing = false;
                    break;
                case "GetDeviceInfo":
                    reply["PID"] = PID; reply["VID"] = VID; reply["SN"] = SN;
                    break;
                case "GetDeviceRes":
                    reply["Resolution"] = new JArray(Resolutions.Select(r => new JObject { ["Width"] = r[0], ["Height"] = r[1] }));
                    break;
                case "GetVideoProp":
                    if (!props.TryGetValue((string)request["VideoProperty"] ?? "", out prop)) { result = 3; break; }
                    reply[(string)request["VideoProperty"]] = new JObject { ["type"] = "int", ["min"] = prop[0], ["max"] = prop[1], ["step"] = prop[2], ["default"] = prop[3], ["value"] = prop[4] };
                    break;
                case "SetVideoProp":
                    int cur = (int)request["Cur"];
                    reply["VideoProperty"] = request["VideoProperty"];
                    if (!props.TryGetValue((string)request["VideoProperty"] ?? "", out prop) || cur < prop[0] || cur > prop[1]) { result = 3; break; }
                    prop[4] = cur;
                    break;
                case "ReOpenStream":
                case "KeepAlive":
                    break;
                case "GetErrorCode":
                    return new JObject { ["Method"] = method, ["code"] = errorCode };
                case "ReOpenDevice":
                    DropConnections();
                    return null;
                default:
                    result = 1;
                    break;
            }
            errorCode = result;
            reply["Result"] = result;
            return reply;
        }

        void SendFrames()
        {
            byte[] frame = new byte[0];
            while (running)
            {
                if (previewing)
                {
                    int w, h;
                    lock (sizeLock) { w = width; h = height; }
                    if (frame.Length != 8 + w * h * 3 || BitConverter.ToInt32(frame, 0) != w) frame = Page(w, h);
                    Send(images, frame);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>A bright page over the middle half of a dark frame.</summary>
        static byte[] Page(int w, int h)
        {
            byte[] frame = new byte[8 + w * h * 3];
            BitConverter.GetBytes(w).CopyTo(frame, 0);
            BitConverter.GetBytes(h).CopyTo(frame, 4);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    bool page = x >= w / 4 && x < w / 4 + w / 2 && y >= h / 4 && y < h / 4 + h / 2;
                    int i = 8 + (y * w + x) * 3;
                    frame[i] = frame[i + 1] = frame[i + 2] = (byte)(page ? 230 : 20);
                }
            return frame;
        }

        void Send(List<TcpClient> link, byte[] data)
        {
            TcpClient[] clients;
            lock (all) clients = link.ToArray();
            foreach (TcpClient client in clients)
            {
                try { client.GetStream().Write(data, 0, data.Length); }
                catch (Exception) { lock (all) { link.Remove(client); all.Remove(client); } client.Close(); }
            }
        }

        /// <summary>WifiCamera.exe name vid pid sn [controlPort imagePort keyPort]</summary>
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: WifiCamera.exe name vid pid sn [controlPort imagePort keyPort]");
                return;
            }
            WifiCamera camera = new WifiCamera(args[0], int.Parse(args[1]), int.Parse(args[2]), args[3]);
            if (args.Length >= 7)
            {
                camera.ControlPort = int.Parse(args[4]); camera.ImagePort = int.Parse(args[5]); camera.KeyPort = int.Parse(args[6]);
            }
            camera.Start();
            Console.WriteLine("camera " + camera.Name + ": control " + camera.ControlPort + ", image " + camera.ImagePort + ", key " + camera.KeyPort + "; type a key name and Enter to press it");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "") camera.Press(line.Trim());
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
