/*
 * Static, queue-based logger. The WriteLog overloads filter each message against AllowLog and
 * enqueue it under a lock on the shared queue. The static constructor registers a TxtLogWriter and
 * reads settings through InitAppConfig, which also deletes expired day folders. It then starts one
 * thread-pool loop that dequeues messages one at a time and passes each to every registered
 * writer. The public static settings are read by the writers at write time, so changing them
 * affects later writes. Because that loop is the only consumer, writers are called from a single
 * thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Common.ConfigAPPSet;
using System.Reflection;

namespace Common.Log
{
	/// <summary>
	/// 日志帮助类（支持多平台日志）
	/// </summary>
	public class LogHelper
	{
		/// <summary>
		/// Shared by producers (WriteLog) and the single consumer loop; every Enqueue and Dequeue
		/// locks on this queue object.
		/// </summary>
		private static readonly Queue<MsgInfo> srMsgQueue;

		/// <summary>
		/// Filled only in the static constructor; the loop calls the writers in list order.
		/// </summary>
		private static readonly List<ILogWriter> srLogWriters;

		/// <summary>
		/// 日志根目录
		/// </summary>
		public static string LogRootPath = Directory.GetCurrentDirectory();
		/// <summary>
		/// 允许记录哪种日志类型（all、Error、Warn、Debug、Info、status）
		/// </summary>
		public static string AllowLog = "all";//保证默认就是全，不然se 使用时写入日志错误
		/// <summary>
		/// 日志大小
		/// </summary>
		public static int LogSize= 10;
		/// <summary>
		/// 日志保存时间
		/// </summary>
		public static int LogSaveTime = 7;

		static LogHelper()
		{
			srMsgQueue = new Queue<MsgInfo>();
			srLogWriters = new List<ILogWriter>();

			try
			{
				// TxtLogWriter is the only writer registered here.
				srLogWriters.Add(new TxtLogWriter());

				// Also purges old day folders; a failure here is logged and the background loop
				// still starts, keeping the settings read so far.
				try
				{
					InitAppConfig();
				}
				catch (Exception)
				{
					// The message gets MsgInfo's defaults (Error level, HotTemp folder), so it is
					// dropped if AllowLog names another level; otherwise the loop writes it later.
					WriteLog(new MsgInfo { Content = "日志初始化错误。" });
				}

				//支持多平台写日志
				System.Threading.ThreadPool.QueueUserWorkItem((state) =>
				{
					MsgInfo msg;//缓存日志实体

					while (true)
					{
						// Count is read outside the lock, but only this loop dequeues, so a
						// nonzero count still holds when the lock is taken.
						if (srMsgQueue.Count > 0)
						{
							lock (srMsgQueue)
							{
								msg = srMsgQueue.Dequeue();//出队
							}

							//多平台写入日志
							if (msg != null)
							{
								foreach (var logWriter in srLogWriters)
								{
									// An exception thrown by a writer loses this message for that
									// writer only; the loop goes on with the next one.
									try
									{
										logWriter.WriteLogInfo(msg);//入栈写入日志文本
									}
									catch (Exception) { }
								}
							}
							msg = null;//处理完对清空实体
						}
						else
						{
							// With an empty queue the loop polls every 30 ms; it never exits.
							System.Threading.Thread.Sleep(30);
						}
					}
				});
			}
			catch (Exception)
			{
				WriteLog(new MsgInfo { Content = "日志初始化错误。" });
			}
		}

		/// <summary>
		/// 初始化读取App.config配置文件的值
		/// </summary>
		private static void InitAppConfig()
		{
			//1、日志记录级别
			var logAllowLevel = AppConfigHelp.GetLogAllowLevel();
			// An empty or missing setting keeps the default "all".
			if (!string.IsNullOrEmpty(logAllowLevel)) AllowLog = logAllowLevel;
			//2、日志保存路径
			var logPath = AppConfigHelp.GetLogRootPath();
			if (!string.IsNullOrEmpty(logPath))
			{
				int n;
				if (int.TryParse(logPath, out n))
				{
					// Only the value 1 moves the root to the user's ApplicationData folder plus
					// fixed subfolders; any other value keeps the current directory.
					if (n == 1)
					{
						LogRootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalreRex\\CabinetTool";
					}
				}
			}
            //3、日志保存时间
            var logSaveTime = AppConfigHelp.GetLogSaveTime();
            if (!string.IsNullOrEmpty(logSaveTime))
            {
                int n;
                if (int.TryParse(logSaveTime, out n))
                {
                    // Any integer is accepted: 0 deletes every day folder before today, and a
                    // negative value also deletes today's.
                    LogSaveTime = n;
                }
            }
            //4、日志大小（单位Mb）最小10Mb，最大100Mb
            var logSize = AppConfigHelp.GetLogSize();
            if (!string.IsNullOrEmpty(logSize))
            {
                int n;
                if (int.TryParse(logSize, out n))
                {
                    // Out-of-range values fall back to 10, e.g. 150 becomes 10 while 50 is kept.
                    if (n < 10 || n > 100) n = 10;
                    LogSize = n;
                }
            }
            // Walks the Log\year\month\day layout that TxtLogWriter creates; GetFilePath returns
            // null when a level is missing.
            var y=GetFilePath($@"{LogRootPath}\Log");
            // Midnight today, so day differences come out as whole numbers.
            var date = DateTime.Now.Date;
            if (y!=null)
            {
                for (int i = 0; i < y.Length; i++)//获取年份
                {
                    var m = GetFilePath($@"{LogRootPath}\Log\{y[i]}");
                    if (m != null)
                    {
                        for (int j = 0; j < m.Length; j++)//获取月的文件夹
                        {
                            var d = GetFilePath($@"{LogRootPath}\Log\{y[i]}\{m[j]}");
                            if (d != null)
                            {
                                for (int k = 0; k < d.Length; k++)//判断日期是否超过保存日志的日期
                                {
                                    DateTime dirDate;
                                    // Folder names that are not exactly yyyyMMdd are skipped; with
                                    // LogSaveTime 7, a folder 8 days old gives 8 > 7 and is
                                    // deleted, while one 7 days old is kept.
                                    if (DateTime.TryParseExact(d[k], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dirDate)
                                        && (date - dirDate).TotalDays > LogSaveTime)
                                    {
                                        // A recursive delete removes the PathEnum subfolders and
                                        // rotated files; an exception here leaves the remaining
                                        // folders unchecked and reaches the constructor's catch.
                                        Directory.Delete($@"{LogRootPath}\Log\{y[i]}\{m[j]}\{d[k]}", true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }



        /// <summary>
        /// 写日志错误信息
        /// </summary>
        /// <param name="exceptionTxt">写日志的错误信息</param>
        public static void WriteLog(MsgInfo exceptionTxt)
		{
			// Matching is case-insensitive; "no" turns off all logging.
			if (AllowLog.ToLower() == "no") return;

			// A null message is dropped. The filter is a single level, not a threshold: AllowLog
			// "warn" keeps only Warn messages.
			if (exceptionTxt != null && (AllowLog.ToLower() == "all" || AllowLog.ToLower() == exceptionTxt.ErrLevel.ToString().ToLower()))
			{
				lock (srMsgQueue)
				{
					srMsgQueue.Enqueue(exceptionTxt);
				}
			}
		}

		/// <summary>
		/// 写日志错误信息
		/// </summary>
		/// <param name="caption">错误标题</param>
		/// <param name="log">错误日志</param>
		/// <param name="errLevel">错误级别</param>
		public static void WriteLog(string caption, string log, ErrLevel errLevel)
		{
			// Always writes to the HotTemp folder.
			WriteLog(new MsgInfo { Caption = caption, Content = log, ErrLevel = errLevel, FileNamePath = PathEnum.HotTemp });
		}
        /// <summary>
        /// 写info日志
        /// </summary>
        /// <param name="msg">需要写的错误日志</param>
        /// <param name="pathEnum">你需要日志写入的文件夹</param>
        public static void WriteInfo(string msg,PathEnum pathEnum)
        {
            // Kept only when AllowLog is "all" or "info".
            WriteLog(new MsgInfo { Content = msg, ErrLevel=ErrLevel.Info, FileNamePath = pathEnum});
        }

        /// <summary>
        /// 写日志错误信息
        /// </summary>
        /// <param name="caption">错误标题</param>
        /// <param name="ex">错误日志</param>
        /// <param name="errLevel">错误级别</param>
        /// <param name="pathEnum">你自定义的路径名</param>
        public static void WriteLog(string caption, Exception ex, ErrLevel errLevel, PathEnum pathEnum=PathEnum.HotTemp)
		{
            // If ex is null, both parts concatenate as empty, so Content is just a newline.
            WriteLog(new MsgInfo {
                Caption = caption,
                Content = ex?.Message + Environment.NewLine + ex?.StackTrace,
                ErrLevel = errLevel,
                FileNamePath = pathEnum
            });
		}

		/// <summary>
		/// 枚举指定文件夹下面的所有文件
		/// </summary>
		/// <param name="directoryPath">文件夹路径</param>
		/// <returns></returns>
		public static String[] GetFileNames(String directoryPath)
		{
			if (!IsExistDirectory(directoryPath))
			{
				// A missing directory raises FileNotFoundException.
				throw new FileNotFoundException();
			}
			// Full paths of files directly inside the folder; subfolders are not searched.
			return Directory.GetFiles(directoryPath);
		}

		public static bool IsExistDirectory(String directoryPath)
		{
			return Directory.Exists(directoryPath);
		}

        /// <summary>
        /// 获取路径下面的子文件夹名称
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] GetFilePath(string path)
        {
            // Returns null rather than an empty array when the folder is missing, so callers test
            // for null.
            if (Directory.Exists(path))
            {
                var directories = Directory.GetDirectories(path);
                var names = new string[directories.Length];
                for (int i = 0; i < directories.Length; i++)
                {
                    // Path.GetFileName on a directory path yields its last segment, the folder
                    // name.
                    names[i] = Path.GetFileName(directories[i]);
                }

                return names;
            }
            return null;
        }
        /// <summary>
        /// 记录当前的堆栈信息
        /// </summary>
        /// <param name="message"></param>
        public static void LogStackTrace(string message)
        {
            try
            {
                // Passing true captures file and line data; where none is available the file name
                // is null and the numbers are 0.
                StackTrace stackTrace = new StackTrace(true);
                string log = message + "\nStack Trace:\n";

                // Frame 0 is LogStackTrace itself, so the trace starts with this method.
                for (int i = 0; i < stackTrace.FrameCount; i++)
                {
                    StackFrame stackFrame = stackTrace.GetFrame(i);
                    MethodBase method = stackFrame.GetMethod();
                    string fileName = stackFrame.GetFileName();
                    int lineNumber = stackFrame.GetFileLineNumber();
                    int columnNumber = stackFrame.GetFileColumnNumber();

                    log += $"  at {method} in {fileName ?? "[Unknown File]"}:line {lineNumber}:{columnNumber}\n";
                }

                // Logged at Info in HotTemp, so it is kept only when AllowLog is "all" or "info".
                WriteLog("LogStackTrace调用堆栈", log, ErrLevel.Info);
            }
            catch (Exception ex)
            {
                // Any failure while walking the frames is logged at Error instead.
                WriteLog("LogStackTrace获取堆栈信息异常", ex, ErrLevel.Error);
            }
        }
    }
}
