/*
 * Reads four logging settings as raw strings from the application config's appSettings. Nothing is
 * parsed, range-checked or defaulted here, so all conversion and fallback is left to the caller.
 */
using System.Configuration;

namespace Common.ConfigAPPSet
{
	/// <summary>
	/// 读取App.config中appSettings的日志配置，键不存在时返回null
	/// </summary>
	public static class AppConfigHelp
	{
		/// <summary>
		/// 日志记录级别（LogAllowLevel）
		/// </summary>
		public static string GetLogAllowLevel()
		{
			// The value is returned exactly as written, so a level such as "wArN" keeps its
			// casing.
			return ConfigurationManager.AppSettings["LogAllowLevel"];
		}

		/// <summary>
		/// 日志保存路径（LogRootPath）
		/// </summary>
		public static string GetLogRootPath()
		{
			return ConfigurationManager.AppSettings["LogRootPath"];
		}

		/// <summary>
		/// 日志保存时间（LogSaveTime）
		/// </summary>
		public static string GetLogSaveTime()
		{
			return ConfigurationManager.AppSettings["LogSaveTime"];
		}

		/// <summary>
		/// 日志大小（LogSize）
		/// </summary>
		public static string GetLogSize()
		{
			return ConfigurationManager.AppSettings["LogSize"];
		}
	}
}
