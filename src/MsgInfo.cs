using System;

namespace Common.Log
{
	/// <summary>
	/// 消息实体类
	/// </summary>
	public class MsgInfo
	{
		/// <summary>
		/// 消息标题
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// 消息内容
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// 消息级别
		/// </summary>
		public ErrLevel ErrLevel { get; set; }

		/// <summary>
		/// 添加时间
		/// </summary>
		public string AddTime { get; set; }

		/// <summary>
		/// 文件夹路径（自定义路径）
		/// </summary>
		public PathEnum FileNamePath { get; set; }

		/// <summary>
		/// Defaults: Error level, HotTemp folder, and the time of creation rather than of writing,
		/// so queue delay does not shift the logged time.
		/// </summary>
		public MsgInfo()
		{
			this.ErrLevel = ErrLevel.Error;
			// The leading arrow text is part of the value because the writer concatenates it
			// directly into the line.
			this.AddTime = "  ->  AddTime : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			this.FileNamePath = PathEnum.HotTemp;
		}

	}
}
