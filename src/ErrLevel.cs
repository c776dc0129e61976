/*
 * Severity levels; each name is matched against AllowLog and used in log file names.
 */
namespace Common.Log
{
	/// <summary>
	/// 日志记录类型枚举
	/// </summary>
	public enum ErrLevel
	{
		Error = 0,
		Warn = 1,
		Debug = 2,
		Info = 3,
		Status = 4,
		Test = 5
	}
}
