/*
 * A log writer whose WriteLogInfo takes a message and returns without doing anything.
 */
namespace Common.Log
{
	public class SqlLogWriter : ILogWriter
	{
		public void WriteLogInfo(MsgInfo msg)
		{
		}
	}
}
