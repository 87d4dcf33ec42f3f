using System;
using System.Collections.Generic;
using System.Threading;
using BBase;
using BWireless;

namespace BWirelessExample
{
    /// <summary>
    /// 示例：连接（替身）相机，打印设备信息和分辨率，打开小尺寸预览，两秒内计帧并打印按键，然后关闭。
    /// 每一步都经 LoggerManager 写入日志（工作目录下的 Logs\）。
    /// 参数：[ip controlPort imagePort keyPort]，缺省 127.0.0.1 18081 18080 18082。
    /// </summary>
    class Program
    {
        static void Step(string text)
        {
            Console.WriteLine(text);
            LoggerManager.Instance.WriteLog(text);
        }

        static string Describe(Reply reply)
        {
            if (reply == null) { return "null"; }
            return reply.Result ? "成功" : "失败: " + reply.ErrorMessage;
        }

        static void Main(string[] args)
        {
            Bwireless camera = new Bwireless();
            camera.KeyPort = 18082;
            if (args.Length >= 4)
            {
                camera.Ip = args[0];
                camera.ControlPort = int.Parse(args[1]);
                camera.ImagePort = int.Parse(args[2]);
                camera.KeyPort = int.Parse(args[3]);
            }
            Reply reply = camera.ConnectToServer();
            Step("连接: " + Describe(reply));
            if (!reply.Result) { camera.Close(); return; }

            DeviceInfo info = camera.GetDeviceInfo();
            Step(info == null ? "设备信息: 无" : "设备信息: " + info.Name + " VID " + info.VID + " PID " + info.PID + " SN " + info.SN);

            List<Resolution> resolutions = camera.GetDeviceReslist();
            if (resolutions != null)
            {
                foreach (Resolution res in resolutions) { Step("分辨率: " + res.Width + "*" + res.Height); }
            }

            int frames = 0;
            camera.GotFrame += (data, length, width, height) => Interlocked.Increment(ref frames);
            camera.OnKeyPressedHandle += key => Step("按键: " + key);
            Step("打开预览 320*240: " + Describe(camera.OpenPreview(new Resolution { Width = 320, Height = 240 })));
            Thread.Sleep(2000);
            Step("两秒内收到帧数: " + frames);

            Step("关闭预览: " + Describe(camera.ClosePreview()));
            Step("断开: " + Describe(camera.DisConnect()));
            camera.Close();
        }
    }
}
