/*
 * Checks the two logging components against files under fresh temporary folders. It covers
 * LoggerManager's daily file, its use from two threads and its pruning of old logs, plus Log's
 * level filter and on/off switch, including through the separate Logtest program run under Mono.
 * TestDir gives each test its own folder and a polling wait that the other test files share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using BBase;
using CLog;
using Xunit;

// The tests share the working directory, Mono's registry and the stand-ins' ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestDir
    {
        public static string Make()
        {
            // A GUID per call keeps the folders of different tests and runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "suite-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Polls the condition until it holds or the time runs out; returns whether it held.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            return condition();
        }
    }

    public class BBaseTests
    {
        [Fact]
        public void LoggerManager_WritesTheDailyFileFromTwoThreads_AndClearupDeletesOnlyOldLogs()
        {
            string dir = TestDir.Make();
            string before = Environment.CurrentDirectory;
            // The instance is taken while the working directory is dir, and the assertions below
            // expect its Logs folder there even after the directory is restored.
            Environment.CurrentDirectory = dir;
            LoggerManager logger = LoggerManager.Instance;
            Environment.CurrentDirectory = before;

            logger.WriteLog("相机已连接");
            string today = Path.Combine(dir, "Logs", DateTime.Now.ToString("yyyy.MM.dd") + ".txt");
            // Each written line carries the message after three spaces.
            Assert.Contains("   相机已连接", File.ReadAllText(today));

            // Two threads write 1000 lines each into the same file; the last line of each must be
            // present.
            ThreadStart writer = () => { for (int i = 0; i < 1000; i++) logger.WriteLog("线程" + Thread.CurrentThread.ManagedThreadId + "第" + i + "条"); };
            Thread first = new Thread(writer), second = new Thread(writer);
            first.Start(); second.Start(); first.Join(); second.Join();
            string all = File.ReadAllText(today);
            foreach (Thread t in new[] { first, second })
            {
                Assert.Contains("   线程" + t.ManagedThreadId + "第999条", all);
            }

            string old = Path.Combine(dir, "Logs", "old.txt");
            File.WriteAllText(old, "x");
            // Ten days old against a limit of 7, so ClearupLog must remove it and keep today's
            // file.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-10));
            logger.ClearupLog(7);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(today));
        }
    }

    public class CLogTests
    {
        static string DayFile(string dir)
        {
            DateTime now = DateTime.Now;
            // The day file name is the year, month and day without zero padding, each followed by
            // its Chinese unit character, ending in .Log.
            return Path.Combine(dir, now.Year + "年" + now.Month + "月" + now.Day + "日.Log");
        }

        [Fact]
        public void Log_WritesAtOrAboveTheLevel_AndUndefineAlways_UntilDisabled()
        {
            string dir = TestDir.Make();
            // The threshold is Warning: Record is below it and must be skipped, while a message
            // without a level is tagged Undefine and written anyway.
            Log log = new Log(dir, LevelData.Warning);
            log.SysLogerWiter("低级别", LevelData.Record);
            log.SysLogerWiter("同级别", LevelData.Warning);
            log.SysLogerWiter("高级别", LevelData.Error);
            log.SysLogerWiter("无级别");

            string text = File.ReadAllText(DayFile(dir), Encoding.Default);
            Assert.Contains("——[Warning]同级别\r\n", text);
            Assert.Contains("——[Error]高级别\r\n", text);
            Assert.Contains("——[Undefine]无级别\r\n", text);
            Assert.DoesNotContain("低级别", text);

            // Disabling stops every write, with or without a level.
            log.IsEnable = false;
            log.SysLogerWiter("已关闭", LevelData.Error);
            log.SysLogerWiter("已关闭无级别");
            Assert.DoesNotContain("已关闭", File.ReadAllText(DayFile(dir), Encoding.Default));
        }

        [Fact]
        public void Logtest_LeavesItsErrorLineInTheDocumentsFolder()
        {
            string home = TestDir.Make();
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logtest.exe") + "\"");
            info.UseShellExecute = false;
            // The test expects the log under HOME, which Mono uses as the documents folder;
            // MONO_IOMAP=all lets Mono match Windows-style paths regardless of case and
            // separators.
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
            string text = File.ReadAllText(DayFile(Path.Combine(home, "TheImagingCenter", "LOG")), Encoding.Default);
            Assert.Contains("[Error]程序错误，请重启！", text);
        }
    }
}
