using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OneKeyStartServer;
using Xunit;

namespace Tests
{
    /// <summary>CameraManage through the LibProcess stand-in, whose cameras and presses come from a file.</summary>
    public class CameraManageTests
    {
        [Fact]
        public void CameraManage_ListsReadsRefusesAuthorisationAndPollsButtons()
        {
            string file = Path.Combine(TestDir.Make(), "cameras.txt");
            // Each camera line gives VID, PID, BCD, a comma-separated format list and then the
            // name, as the asserts below read back: camera 0 has VID 1234, PID 5678 and BCD 0100.
            File.WriteAllText(file, "camera 1234 5678 0100 MJPG,YUY2 Visual Presenter\ncamera 0AC8 3420 0212 YUY2 USB Camera\n");
            Environment.SetEnvironmentVariable("LIBPROCESS_CAMERAS", file);

            CameraManage manage = new CameraManage(IntPtr.Zero, false);
            Assert.Equal(new[] { "Visual Presenter", "USB Camera" }, manage.GetAllTheDevice());
            Assert.Equal(new[] { "5678", "1234", "0100" }, new[] { manage.GetPID(0), manage.GetVID(0), manage.GetDeviceBCD(0) });
            Assert.Equal("0AC8", manage.GetVID(1));
            Assert.True(manage.StartPreview(0));
            // Camera 0 offers MJPG and YUY2 and gives image output; camera 1 offers only YUY2 and
            // does not.
            Assert.True(manage.GetImageOutPut());
            Assert.True(manage.ClosePreview(0));
            manage.StartPreview(1);
            Assert.False(manage.GetImageOutPut());
            Assert.False(manage.CheckCameraDeviceLegal(0));

            List<byte> pressed = new List<byte>();
            CameraManage.RemoteButtonPressedDelegate handler = code => { lock (pressed) pressed.Add(code); };
            CameraManage.RemoteButtonPressed += handler;
            try
            {
                manage.CheckCameraButtonStateCycleStart();
                // Only the presses tagged with camera 1, the one last previewed, are expected to
                // reach the handler, so code 7 on camera 0 is left out and the list ends as 5, 2
                // in file order.
                File.AppendAllText(file, "press 0 7\npress 1 5\npress 1 2\n");
                Assert.True(TestDir.WaitFor(() => pressed.Count >= 2, 5000));
                manage.CheckCameraButtonStateCycleStop();
                // Waits after stopping so that any press still delivered late would show up in the
                // check below.
                Thread.Sleep(300);
                lock (pressed) Assert.Equal(new byte[] { 5, 2 }, pressed);
            }
            finally
            {
                // RemoteButtonPressed is static, so the handler must be removed or it would keep
                // collecting presses in later tests.
                CameraManage.RemoteButtonPressed -= handler;
            }
        }
    }

    /// <summary>The service as mono-service runs it, beside a run.exe that notes each start.</summary>
    public class OneKeyStartServiceTests
    {
        sealed class ServiceRun : IDisposable
        {
            public string Dir = TestDir.Make();
            string cameras;
            /// <summary>
            /// Bound before the service starts so its first datagrams to port 19930 are not lost.
            /// </summary>
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 19930));
            const string Camera = "camera 1234 5678 0100 MJPG Visual Presenter\n";

            public ServiceRun(bool withCamera = true)
            {
                foreach (string name in new[] { "OneKeyStartServer.exe", "OneKeyStartServer.exe.config", "Cjwdev.WindowsApi.dll", "libLibProcess.so" })
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Dir, name));
                }
                // run.exe is a shell script that appends one line to started.txt each time it
                // runs, which Starts counts.
                File.WriteAllText(Path.Combine(Dir, "run.exe"), "#!/bin/sh\necho started >> \"$(dirname \"$0\")/started.txt\"\n");
                Process.Start("chmod", "+x \"" + Path.Combine(Dir, "run.exe") + "\"").WaitForExit();
                cameras = Path.Combine(Dir, "cameras.txt");
                File.WriteAllText(cameras, withCamera ? Camera : "");
                // -l names the lock file that mono-service writes the service's process id into,
                // which Dispose reads to kill it; -d sets the service's directory.
                ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:service.lock -d:\"" + Dir + "\" OneKeyStartServer.exe");
                info.UseShellExecute = false;
                info.WorkingDirectory = Dir;
                info.EnvironmentVariables["LIBPROCESS_CAMERAS"] = cameras;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process.Start(info).WaitForExit();
                // Receive throws after 10 seconds instead of blocking the test forever when no
                // datagram comes.
                udp.Client.ReceiveTimeout = 10000;
            }

            public void PlugIn()
            {
                File.AppendAllText(cameras, Camera);
            }

            public void Press(int code)
            {
                File.AppendAllText(cameras, "press 0 " + code + "\n");
            }

            public string NextDatagram()
            {
                IPEndPoint from = null;
                return Encoding.Default.GetString(udp.Receive(ref from));
            }

            public int Starts()
            {
                string started = Path.Combine(Dir, "started.txt");
                return File.Exists(started) ? File.ReadAllLines(started).Length : 0;
            }

            public void Dispose()
            {
                udp.Close();
                int pid = int.Parse(File.ReadAllText(Path.Combine(Dir, "service.lock")).Trim());
                Process.Start("kill", pid.ToString()).WaitForExit();
                // Waits until the process is gone from /proc so the next test never overlaps with
                // this service.
                TestDir.WaitFor(() => !Directory.Exists("/proc/" + pid));
            }
        }

        [Fact]
        public void ButtonPresses_AreForwardedByUdp_AndStartRunExe_AfterTheFirstIsDropped()
        {
            using (ServiceRun service = new ServiceRun())
            {
                service.Press(3);
                Assert.Equal("[KEY3/]", service.NextDatagram());
                // The first press of code 2 gives no datagram and no start; the datagram for 9
                // shows it was handled before the next read.
                service.Press(2);
                service.Press(9);
                Assert.Equal("[KEY9/]", service.NextDatagram());
                Assert.Equal(0, service.Starts());
                service.Press(2);
                // The second press of code 2 is forwarded and starts run.exe exactly once.
                Assert.Equal("[KEY2/]", service.NextDatagram());
                Assert.True(TestDir.WaitFor(() => service.Starts() > 0, 5000));
                Assert.Equal(1, service.Starts());
            }
        }

        [Fact]
        public void AFirstPressOfCode1_IsForwardedAndStartsRunExe()
        {
            using (ServiceRun service = new ServiceRun())
            {
                // Code 1 is forwarded and starts run.exe even as the very first press.
                service.Press(1);
                Assert.Equal("[KEY1/]", service.NextDatagram());
                Assert.True(TestDir.WaitFor(() => service.Starts() > 0, 5000));
                Assert.Equal(1, service.Starts());
            }
        }

        [Fact]
        public void ACameraPluggedInAfterTheStart_IsFoundAndPolled()
        {
            using (ServiceRun service = new ServiceRun(false))
            {
                // Lets the service start with no camera, so the press only arrives if it finds the
                // camera plugged in afterwards.
                Thread.Sleep(2000);
                service.PlugIn();
                service.Press(1);
                Assert.Equal("[KEY1/]", service.NextDatagram());
            }
        }
    }
}
