/*
 * Checks the button-to-action map, Base64 text coding through a code page, the BHCam native
 * declarations and the VideoGuider Task2 installer step. The BHCam test builds the init block and
 * buffers in unmanaged memory, runs init, list, preview and query in that order, and releases
 * everything after Dispose. The Task2 tests set up an App Paths registry entry and support files,
 * queue tasks on a TaskManger, and read each task's reported outcome tagged with its queue
 * position.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using VideoGuider;
using VideoPaint.Model;
using Xunit;

namespace Tests
{
    public class VideoPaintModelTests
    {
        [Fact]
        public void GetButtonFunction_MapsTheThreeButtons_AndNoneFromThree()
        {
            ButtonFunctionManage manage = new ButtonFunctionManage();
            // Buttons 0 and 1 keep their preset functions, button 2 gives whatever was set, and
            // any other index, up to 255, gives None.
            manage.ButtonFunction_2 = ButtonFunction.ZoomOut;
            Assert.Equal(ButtonFunction.RotateRight, manage.GetButtonFunction(0));
            Assert.Equal(ButtonFunction.ZoomOut, manage.GetButtonFunction(1));
            Assert.Equal(ButtonFunction.ZoomOut, manage.GetButtonFunction(2));
            Assert.Equal(ButtonFunction.None, manage.GetButtonFunction(3));
            Assert.Equal(ButtonFunction.None, manage.GetButtonFunction(255));
        }

        [Fact]
        public void Base64_RoundTripsThroughACodePage_AndDecodeKeepsInputOnBadCodePage()
        {
            // The expected Base64 is of the bytes the gb2312 code page gives for the text; an
            // unknown code page makes DecodeBase64 return its input unchanged.
            string encoded = Base64.EncodeBase64("gb2312", "实物展台");
            Assert.Equal(Convert.ToBase64String(new byte[] { 0xCA, 0xB5, 0xCE, 0xEF, 0xD5, 0xB9, 0xCC, 0xA8 }), encoded);
            Assert.Equal("实物展台", Base64.DecodeBase64("gb2312", encoded));
            Assert.Equal(encoded, Base64.DecodeBase64("no-such-code-page", encoded));
        }
    }

    /// <summary>BHCam's declarations against the BHYF_CamCtl stand-in.</summary>
    public class BHCamTests
    {
        [Fact]
        public void BHCam_ListsTheCamera_AndAPreviewDeliversFramesOfTheChosenSize()
        {
            int[] seen = null;
            // Records the size of each delivered frame and returns 0 to the native side.
            BHCam.pGotFrameCallBack gotFrame = (image, width, height, size) => { seen = new[] { width, height, size }; return 0; };
            BHCam.BHCamInitData init = new BHCam.BHCamInitData { pGotFrameCallBackFunc = gotFrame };
            IntPtr pInit = Marshal.AllocHGlobal(Marshal.SizeOf(init));
            // false because pInit is fresh memory with no earlier structure to release.
            Marshal.StructureToPtr(init, pInit, false);
            // Room for eight device records; the list call is given that same count.
            IntPtr devices = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BHCam.BHCamDeviceData)) * 8);
            IntPtr frame = Marshal.AllocHGlobal(640 * 480 * 3);
            try
            {
                Assert.Equal(1, BHCam.BHYF_Camctl_Init(pInit));
                Assert.Equal(1, BHCam.BHYF_Camctl_GetDeviceList(devices, 8));
                Assert.Equal("USB Document Camera", ((BHCam.BHCamDeviceData)Marshal.PtrToStructure(devices, typeof(BHCam.BHCamDeviceData))).m_u8DeviceName);

                // Device 0 with resolution choice 2 must deliver 640x480 frames to the callback
                // within 5 s, and QueryFrame must report the same size into a buffer of that size.
                Assert.Equal(1, BHCam.BHYF_Camctl_StartPreview(0, 2));
                Assert.True(TestDir.WaitFor(() => seen != null, 5000));
                Assert.Equal(new[] { 640, 480, 640 * 480 * 3 }, seen);
                int width = 0, height = 0, size = 0;
                Assert.Equal(1, BHCam.BHYF_Camctl_QueryFrame(frame, ref width, ref height, ref size));
                Assert.Equal(new[] { 640, 480, 640 * 480 * 3 }, new[] { width, height, size });
                BHCam.BHYF_Camctl_StopPreview();
            }
            finally
            {
                // Dispose runs before the memory is freed so the native side stops using it first;
                // KeepAlive holds the delegate until then, since the native side keeps only a
                // function pointer that the collector can't see.
                BHCam.BHYF_Camctl_Dispose();
                GC.KeepAlive(gotFrame);
                Marshal.FreeHGlobal(frame);
                Marshal.FreeHGlobal(devices);
                Marshal.FreeHGlobal(pInit);
            }
        }
    }

    public class VideoGuiderTests
    {
        /// <summary>
        /// The App Paths default value for VideoPaint.exe, from which Task2 finds the program's
        /// folder.
        /// </summary>
        const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\VideoPaint.exe";
        /// <summary>
        /// The files Task2 copies from the support folder beside the running program; each test
        /// file holds its own name so the copy can be checked.
        /// </summary>
        static readonly string[] SupportFiles = { "Cjwdev.WindowsApi.dll", "installservice.bat", "LibProcess.dll", "msvcp120.dll", "msvcr120.dll", "OneKeyStartServer.exe", "removeservice.bat", "Run.exe" };

        static BlockingCollection<string> RunAll(params IBHTask[] tasks)
        {
            BlockingCollection<string> results = new BlockingCollection<string>();
            TaskManger manager = new TaskManger();
            int index = 0;
            foreach (IBHTask task in tasks)
            {
                // number is a fresh copy on each pass, so each handler tags its results with its
                // own task's 1-based queue position.
                int number = ++index;
                task.ReceivedInfo += (s, e) => results.Add(number + ":" + e.Content);
                manager.AddTask(task);
            }
            manager.Start();
            return results;
        }

        static string Next(BlockingCollection<string> results)
        {
            string result;
            // Fails after 15 s with no result.
            Assert.True(results.TryTake(out result, 15000));
            return result;
        }

        [Fact]
        public void Task2_CopiesTheSupportFilesBesideTheProgramIntoTheServiceFolder_InQueueOrder()
        {
            string dir = TestDir.Make();
            string support = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "support");
            Directory.CreateDirectory(Path.Combine(dir, "VP", "Service"));
            Directory.CreateDirectory(support);
            foreach (string name in SupportFiles)
            {
                File.WriteAllText(Path.Combine(support, name), name);
            }
            string before = Environment.CurrentDirectory;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppPaths))
            {
                // Mixed separators: the folder taken from this value must still resolve to dir/VP,
                // where the Service folder was made.
                key.SetValue("", dir + @"/VP\VideoPaint.exe");
            }
            try
            {
                Environment.CurrentDirectory = dir;
                // Two tasks run in queue order, each reporting "Seccess".
                BlockingCollection<string> results = RunAll(new Task2(), new Task2());
                Assert.Equal("1:Seccess", Next(results));
                Assert.Equal("2:Seccess", Next(results));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Registry.LocalMachine.DeleteSubKey(AppPaths, false);
                Directory.Delete(support, true);
            }
            foreach (string name in SupportFiles)
            {
                // Each copied file must hold the same content as its source.
                Assert.Equal(name, File.ReadAllText(Path.Combine(dir, "VP", "Service", name)));
            }
        }

        [Fact]
        public void Task2_ReportsErrorWithoutTheAppPathsEntryOrItsPath_AndExceptionWithoutTheSupportFiles()
        {
            // No entry gives Error, an entry with no default value gives Error too, and a valid
            // path with no support folder beside the program gives Exception.
            Registry.LocalMachine.DeleteSubKey(AppPaths, false);
            Assert.Equal("1:Error", Next(RunAll(new Task2())));

            string dir = TestDir.Make();
            Directory.CreateDirectory(Path.Combine(dir, "VP", "Service"));
            try
            {
                Registry.LocalMachine.CreateSubKey(AppPaths).Close();
                Assert.Equal("1:Error", Next(RunAll(new Task2())));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppPaths))
                {
                    key.SetValue("", dir + @"/VP\VideoPaint.exe");
                }
                Assert.Equal("1:Exception", Next(RunAll(new Task2())));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(AppPaths, false);
            }
        }
    }
}
