/*
 * Appends timestamped, level-tagged lines to a per-day log file in a directory chosen at
 * construction. The Path setter makes sure that directory exists, and falls back to a folder under
 * the user's Personal folder if creating it throws. The public SysLogerWiter overloads add a level
 * tag, and the two-argument one drops messages below the level property. Both then pass the text
 * to the private writer, which does nothing while IsEnable is false and swallows any write
 * failure.
 */
using System;
using System.IO;

namespace CLog
{
    /// <summary>
    /// 日志类——事件日志
    /// version 1.0
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Backing field for Path, assigned only by its setter.
        /// </summary>
        private string _Path;

        /// <summary>
        /// 启用日志服务
        /// </summary>
        public bool IsEnable { get; set; }

        /// <summary>
        /// 日志保存路径如果写入路径文件夹不存在则进行创建，创建失败则在默认目录进行创建
        /// </summary>
        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                if (Directory.Exists(value))
                    _Path = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        _Path = value;
                    }
                    catch (Exception)
                    {
                        // The fallback replaces value, so _Path holds the fallback folder rather
                        // than the requested one.
                        value = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TheImagingCenter\LOG";
                        // This call is outside any try, so a failure here reaches the caller.
                        Directory.CreateDirectory(value);
                        _Path = value;
                    }
                }
            }
        }

        /// <summary>
        /// 日志等级通过设置日志等级来过滤不重要的信息
        /// </summary>
        public LevelData level { get; set; }

        /// <summary>
        /// CLog 构造函数
        /// </summary>
        public Log()
        {
            IsEnable = true;
            // Going through the setter creates the default directory if it is missing.
            Path = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TheImagingCenter\LOG");
            level = LevelData.Debug;
        }
        /// <summary>
        /// CLog构造函数
        /// </summary>
        /// <param name="path">日志写入路径</param>
        /// <param name="loglevel">日志等级</param>
        public Log(string path, LevelData loglevel)
        {
            IsEnable = true;
            // An uncreatable path ends up as the fallback folder through the setter.
            Path = path;
            level = loglevel;
        }
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="Filecontent"></param>
        private void LogWiter(string Filecontent)
        {
            if (!IsEnable) { return; }
            FileStream file = null;
            try
            {
                string filepath;    //文件路径
                // Parts are not zero-padded, so the fifth day of a month gives "5日" in the name.
                string filename = DateTime.Now.Year.ToString() + "年" + DateTime.Now.Month.ToString() + "月" + DateTime.Now.Day.ToString() + "日" + ".Log";
                filepath = Path + @"\" + filename;
                file = File.Open(filepath, FileMode.OpenOrCreate, FileAccess.Write);
                BinaryWriter filewiter = new BinaryWriter(file);
                string Content = DateTime.Now.ToString("HH:mm:ss") + "——" + Filecontent + "\r\n";
                byte[] filecontent = System.Text.Encoding.Default.GetBytes(Content);
                // Seeking to the end makes OpenOrCreate append; without it each entry would
                // overwrite the file's start.
                filewiter.BaseStream.Seek(0, SeekOrigin.End);
                filewiter.Write(filecontent, 0, filecontent.Length);
                filewiter.Close();
                file.Close();
            }
            catch (Exception) { }
            finally { if (file != null) { file.Close(); } }
        }
        /// <summary>
        /// 记录一条日志，并将log等级设置为Undefine
        /// </summary>
        /// <param name="Filecontent">日志记录内容</param>
        public void SysLogerWiter(string Filecontent)
        {
            // Skips the level filter, so this entry is always written while enabled.
            Filecontent = "[Undefine]" + Filecontent;
            LogWiter(Filecontent);
        }
        /// <summary>
        /// 根据设置记录日志
        /// </summary>
        /// <param name="Filecontent">日志记录</param>
        /// <param name="loglevel">日志等级</param>
        public void SysLogerWiter(string Filecontent, LevelData loglevel)
        {
            // Compares by byte value, Debug 0 to Error 4: with level Warning (2), a Record (1)
            // message is dropped.
            if(loglevel>=level)
            {
                Filecontent = "[" + loglevel.ToString() + "]" + Filecontent;
                LogWiter(Filecontent);
            }
        }
    }
    /// <summary>
    /// 日志等级枚举
    /// </summary>
    public enum LevelData : byte
    {
        /// <summary>
        /// 调试信息，用于分析系统问题
        /// </summary>
        Debug,
        /// <summary>
        /// 一般记录信息
        /// </summary>
        Record,
        /// <summary>
        /// 可能引起问题的警告，非置命
        /// </summary>
        Warning,
        /// <summary>
        /// 一般的异常，可能影响程序的运行，但不影响程序的继续
        /// </summary>
        Exception,
        /// <summary>
        /// 错误异常，已经影响程序的继续执行
        /// </summary>
        Error
    };
}
