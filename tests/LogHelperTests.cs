/*
 * Tests LogHelper. The constructor points it at a fresh temporary root with every level allowed.
 * Each test then triggers writes and polls the expected file, because entries reach disk later.
 * Static-constructor behaviour is tested by running it again in a new AppDomain that has a
 * generated config file, with the read values handed back through domain data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Log;
using Xunit;

namespace Common.Log.Tests
{
	/// <summary>
	/// LogHelper的每项功能各一个测试；设置和后台线程是静态的，所以全部放在一个类里依次运行
	/// </summary>
	public class LogHelperTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own empty root.
		/// </summary>
		private readonly string mRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public LogHelperTests()
		{
			Directory.CreateDirectory(mRoot);
			LogHelper.LogRootPath = mRoot;
			LogHelper.AllowLog = "all";
		}

		/// <summary>
		/// 与TxtLogWriter相同的日期文件夹：Log\年\月\yyyyMMdd
		/// </summary>
		private string DayFolder(int daysAgo = 0)
		{
			var date = DateTime.Now.Date.AddDays(-daysAgo);
			// The month is not zero-padded, matching the folder layout the writer produces.
			return mRoot + "\\Log\\" + date.Year + "\\" + date.Month + "\\" + date.ToString("yyyyMMdd");
		}

		/// <summary>
		/// 等待后台线程写入（最多5秒）后读出文件
		/// </summary>
		private static string ReadWritten(string path, string expected)
		{
			var watch = Stopwatch.StartNew();
			// Polls every 20 ms. An IOException is swallowed and retried, because the file may not
			// exist yet or may be briefly unreadable.
			while (watch.ElapsedMilliseconds < 5000)
			{
				try
				{
					// 与写入方同样共享读写，读取不会让写入失败
					using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						var text = reader.ReadToEnd();
						if (text.Contains(expected)) return text;
					}
				}
				catch (IOException) { }
				Thread.Sleep(20);
			}
			throw new TimeoutException(path + " does not hold " + expected);
		}

		[Fact]
		public void WriteInfo_WritesInfoLineInPathFolder()
		{
			LogHelper.WriteInfo("info message", PathEnum.ImageQuality);

			// The expected path is the PathEnum value as a subfolder of the day folder, then "_"
			// plus the level name and ".log".
			var text = ReadWritten(DayFolder() + "\\ImageQuality\\_Info.log", "info message");
			Assert.StartsWith("[INFO]", text);
		}

		[Fact]
		public void WriteLog_Text_WritesLevelTagAndCaptionInHotTemp()
		{
			LogHelper.WriteLog("warn caption", "warn text", ErrLevel.Warn);

			// With no PathEnum given, the entry is expected in the HotTemp subfolder.
			var text = ReadWritten(DayFolder() + "\\HotTemp\\_Warn.log", "warn text");
			Assert.StartsWith("[WARN]", text);
			Assert.Contains("warn caption", text);
		}

		[Fact]
		public void WriteLog_Exception_WritesMessageAndStackTrace()
		{
			Exception caught;
			try { throw new InvalidOperationException("broken"); }
			catch (Exception ex) { caught = ex; }

			LogHelper.WriteLog("error caption", caught, ErrLevel.Error, PathEnum.RL);

			var text = ReadWritten(DayFolder() + "\\RL\\_Error.log", "broken");
			Assert.Contains(caught.StackTrace, text);
		}

		[Fact]
		public void WriteLog_MsgInfoUnknown_WritesInDayFolder()
		{
			LogHelper.WriteLog(new MsgInfo { Content = "unknown folder", ErrLevel = ErrLevel.Debug, FileNamePath = PathEnum.Unknown });

			// With PathEnum.Unknown, the file is expected directly in the day folder, named
			// "Debug_Debug.log".
			var text = ReadWritten(DayFolder() + "\\Debug_Debug.log", "unknown folder");
			Assert.StartsWith("[DEBUG]", text);
		}

		[Fact]
		public void LogStackTrace_WritesMessageAndFrames()
		{
			LogHelper.LogStackTrace("trace message");

			var text = ReadWritten(DayFolder() + "\\HotTemp\\_Info.log", "trace message");
			Assert.Contains("Stack Trace:", text);
			// Frames are expected to show the method with its parameter types.
			Assert.Contains("LogStackTrace(System.String)", text);
		}

		[Fact]
		public void AllowLog_FiltersByLevelName()
		{
			LogHelper.AllowLog = "no";
			// "no" is expected to block every level, while a level name matched without regard to
			// case lets only that level through.
			LogHelper.WriteLog("c", "blocked by no", ErrLevel.Error);
			LogHelper.AllowLog = "wArN";
			LogHelper.WriteLog("c", "warn passes", ErrLevel.Warn);
			LogHelper.WriteLog("c", "blocked by warn", ErrLevel.Error);
			LogHelper.AllowLog = "all";
			LogHelper.WriteLog("c", "all passes", ErrLevel.Error);

			// 队列按顺序写入，最后一条写完时前面的都已处理
			var error = ReadWritten(DayFolder() + "\\HotTemp\\_Error.log", "all passes");
			// Both blocked lines use Error, so neither may appear in the Error file.
			Assert.DoesNotContain("blocked", error);
			ReadWritten(DayFolder() + "\\HotTemp\\_Warn.log", "warn passes");
		}

		/// <summary>
		/// 在新的AppDomain中以给定的配置文件和当前目录运行静态构造函数，返回读到的设置
		/// </summary>
		private object[] SettingsInNewDomain(params string[] keysAndValues)
		{
			var config = Path.Combine(mRoot, "test.config");
			var adds = "";
			// Arguments are read as key/value pairs. Values are inserted without escaping, so the
			// quote passed later produces an unreadable config file.
			for (int i = 0; i < keysAndValues.Length; i += 2)
				adds += "<add key=\"" + keysAndValues[i] + "\" value=\"" + keysAndValues[i + 1] + "\" />";
			File.WriteAllText(config, "<configuration><appSettings>" + adds + "</appSettings></configuration>");

			// The same ApplicationBase lets the new domain load the test assemblies, and
			// ConfigurationFile makes its appSettings come from the generated file.
			var domain = AppDomain.CreateDomain(Guid.NewGuid().ToString("N"), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			var cwd = Directory.GetCurrentDirectory();
			// The current directory becomes mRoot, which the second case expects as LogRootPath
			// when that key is absent.
			Directory.SetCurrentDirectory(mRoot);
			try
			{
				// Reading LogHelper's fields inside the new domain runs its static constructor
				// there with the generated settings.
				domain.DoCallBack(ReadSettings);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
			return (object[])domain.GetData("settings");
		}

		private static void ReadSettings()
		{
			AppDomain.CurrentDomain.SetData("settings", new object[] { LogHelper.AllowLog, LogHelper.LogRootPath, LogHelper.LogSaveTime, LogHelper.LogSize });
		}

		[Fact]
		public void StaticConstructor_ReadsAppConfigSettings()
		{
			var settings = SettingsInNewDomain("LogAllowLevel", "Warn", "LogRootPath", "1", "LogSaveTime", "3", "LogSize", "150");
			// LogRootPath "1" is expected to map to a folder under the roaming application data
			// folder, and LogSize 150 is expected to come back as 10. Missing keys default to
			// "all" and 7, and a LogSize of 50 is kept.
			Assert.Equal(new object[] { "Warn", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalreRex\\CabinetTool", 3, 10 }, settings);

			settings = SettingsInNewDomain("LogSize", "50");
			Assert.Equal(new object[] { "all", mRoot, 7, 50 }, settings);
		}

		[Fact]
		public void StaticConstructor_PurgesDayFoldersOlderThanLogSaveTime()
		{
			// Folders 0, 7 and 8 days old. With LogSaveTime 7, only the 8-day folder should go,
			// and a folder whose name is not a date is left alone.
			foreach (var days in new[] { 0, 7, 8 }) Directory.CreateDirectory(DayFolder(days));
			var notADate = mRoot + "\\Log\\2020\\1\\backup";
			Directory.CreateDirectory(notADate);

			SettingsInNewDomain("LogSaveTime", "7");

			Assert.True(Directory.Exists(DayFolder(0)));
			Assert.True(Directory.Exists(DayFolder(7)));
			Assert.False(Directory.Exists(DayFolder(8)));
			Assert.True(Directory.Exists(notADate));

			// 配置文件写错时读取失败：这个错误被写入，后台线程照常启动
			SettingsInNewDomain("LogSaveTime", "\"");
			ReadWritten(DayFolder() + "\\HotTemp\\_Error.log", "日志初始化错误");
		}

		[Fact]
		public void WriteLog_OverLogSize_MovesFileToFirstFreeSuffix()
		{
			var path = DayFolder() + "\\HotTemp\\_Status.log";
			Directory.CreateDirectory(DayFolder() + "\\HotTemp");
			// Suffix 1 is already taken, so the oversized file should move to suffix 2 without
			// touching it.
			File.WriteAllText(path + "1", "older");
			// LogSize counts megabytes, and this is one byte past the limit.
			var overLimit = LogHelper.LogSize * 1024L * 1024 + 1;
			using (var stream = new FileStream(path, FileMode.Create)) stream.SetLength(overLimit);

			LogHelper.WriteLog("c", "fresh line", ErrLevel.Status);

			var text = ReadWritten(path, "fresh line");
			Assert.StartsWith("[STATUS]", text);
			Assert.Equal(overLimit, new FileInfo(path + "2").Length);
			Assert.Equal("older", File.ReadAllText(path + "1"));

			// 移走的目标名被文件夹占着时移动失败：这一条丢失，下一条照常写入
			Directory.CreateDirectory(path + "3");
			// Suffixes 1 and 2 are now taken, so the next free target is 3, which is the folder
			// created above.
			using (var stream = new FileStream(path, FileMode.Open)) stream.SetLength(overLimit);
			LogHelper.WriteLog("c", "lost line", ErrLevel.Status);
			LogHelper.WriteLog("c", "after failed move", ErrLevel.Warn);
			// Waiting on a later entry in another file shows that the writer kept running.
			ReadWritten(DayFolder() + "\\HotTemp\\_Warn.log", "after failed move");
		}

		[Fact]
		public void FolderHelpers_ListSubfoldersAndFiles()
		{
			Directory.CreateDirectory(Path.Combine(mRoot, "a", "b"));
			Directory.CreateDirectory(Path.Combine(mRoot, "c"));
			File.WriteAllText(Path.Combine(mRoot, "f.txt"), "");
			var missing = Path.Combine(mRoot, "missing");

			// Only immediate subfolder names are returned, in no fixed order. A missing folder
			// gives null for folders but throws for files, and files come back as full paths.
			Assert.Equal(new[] { "a", "c" }, LogHelper.GetFilePath(mRoot).OrderBy(n => n));
			Assert.Null(LogHelper.GetFilePath(missing));
			Assert.Equal(new[] { Path.Combine(mRoot, "f.txt") }, LogHelper.GetFileNames(mRoot));
			Assert.Throws<FileNotFoundException>(() => LogHelper.GetFileNames(missing));
		}
	}
}
