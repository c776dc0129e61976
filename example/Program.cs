/*
 * Writes one entry through each LogHelper entry point: info, a text warning, a caught exception, a
 * MsgInfo record and a stack trace. It then waits and prints today's log folder, the files in it,
 * and the files in each of its subfolders.
 */
using System;
using System.IO;
using System.Threading;
using Common.Log;

namespace LogExample
{
	/// <summary>
	/// 日志示例：每个公共方法写一次，再列出今天写入的文件夹和文件
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			LogHelper.WriteInfo("示例信息", PathEnum.ImageQuality);
			LogHelper.WriteLog("示例警告", "警告内容", ErrLevel.Warn);
			try
			{
				throw new InvalidOperationException("示例异常");
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("示例错误", ex, ErrLevel.Error, PathEnum.RL);
			}
			LogHelper.WriteLog(new MsgInfo { Caption = "示例调试", Content = "调试内容", ErrLevel = ErrLevel.Debug, FileNamePath = PathEnum.Unknown });
			LogHelper.LogStackTrace("示例堆栈");

			// 后台线程写入日志需要一点时间
			Thread.Sleep(1000);

			// Same layout as the day folder used by the tests. The month has no leading zero, so
			// March gives folder "3", while the last folder is named with the full yyyyMMdd date.
			var today = LogHelper.LogRootPath + "\\Log\\" + DateTime.Now.Year + "\\" + DateTime.Now.Month + "\\" + DateTime.Now.ToString("yyyyMMdd");
			Console.WriteLine(today);
			foreach (var file in LogHelper.GetFileNames(today)) Console.WriteLine("  " + Path.GetFileName(file));
			foreach (var folder in LogHelper.GetFilePath(today))
			{
				Console.WriteLine("  " + folder);
				// GetFilePath yields bare folder names, so each one is joined back onto today's
				// path before listing its files.
				foreach (var file in LogHelper.GetFileNames(today + "\\" + folder)) Console.WriteLine("    " + Path.GetFileName(file));
			}
		}
	}
}
