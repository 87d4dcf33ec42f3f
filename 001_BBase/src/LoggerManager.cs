using System;
using System.IO;

namespace BBase {
	/// <summary>
	/// 日志管理
	/// </summary>
	public class LoggerManager {
		#region 私有字段

		private static bool Enable = true;
		private static LoggerManager instance = null;
		private static readonly object padlock = new object();
		private String m_currentPath;

		#endregion

		#region 构造和析构函数

		/// <summary>
		/// The folder is fixed from the current directory at first use of Instance, so later
		/// working-directory changes do not move the logs.
		/// </summary>
		private LoggerManager() {
			m_currentPath = Environment.CurrentDirectory + @"\Logs\";
		}

		/// <summary>
		/// 获取实例对象
		/// </summary>
		public static LoggerManager Instance {
			get {
				if (instance == null) { //效率问题,减少锁的次数
					lock (padlock) {
						if (instance == null) {
							instance = new LoggerManager();
						}
					}
				}
				return instance;
			}
		}

		#endregion

		#region 公共方法

		/// <summary>
		/// 清理日志文件
		/// </summary>
		public void ClearupLog(int logSaveTimeout) {
			try {
				if (Directory.Exists(m_currentPath) == false) {
					Directory.CreateDirectory(m_currentPath);
				}
				string[] allLogFileName = Directory.GetFiles(m_currentPath, "*.txt", SearchOption.TopDirectoryOnly);
				if (allLogFileName.Length == 0) {
					return;
				}
				DateTime timeNow = DateTime.Now;
				foreach (string fileName in allLogFileName) {
					DateTime creationTime = File.GetCreationTime(fileName);
					TimeSpan deltaTime = timeNow - creationTime;
					// Days is whole days only, so with logSaveTimeout 7 a file aged 7 days 23
					// hours is kept and one aged 8 days is deleted.
					if (deltaTime.Days > logSaveTimeout) {
						// A file that cannot be deleted now is kept for the next cleanup.
						try { File.Delete(fileName); } catch (Exception) { }
					}
				}
			} catch (Exception) {
				// Any failure here also switches off WriteLog for the rest of the process, since
				// Enable is never set back to true.
				Enable = false;
			}
		}

		/// <summary>
		/// 写日志记录
		/// </summary>
		/// <param name="message">日志信息</param>
		public void WriteLog(string message) {
			if (!Enable) {
				return;
			}
			try {
				if (Directory.Exists(m_currentPath) == false) {
					Directory.CreateDirectory(m_currentPath);
				}
				// One file per local calendar day, e.g. "2024.03.05.txt"; ClearupLog only looks at
				// *.txt files in this folder.
				string fileName = m_currentPath + DateTime.Now.ToString("yyyy.MM.dd") + ".txt";
				string time = DateTime.Now.ToString("HH.mm.ss") + "--------------------------------------------------------------------------------";
				message = time + Environment.NewLine + "   " + message + Environment.NewLine + Environment.NewLine;
				// Threads share this one instance and file, so appends are taken one at a time.
				lock (padlock) { File.AppendAllText(fileName, message); }
			} catch (Exception) {
				// The first write error disables logging for good, so one failed write silences
				// every later message.
				Enable = false;
			}
		}
		#endregion
	}
}
