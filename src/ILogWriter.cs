/*
 * Contract for an output target that LogHelper's background loop hands each queued message to.
 */
namespace Common.Log
{
	public interface ILogWriter
	{
		void WriteLogInfo(MsgInfo msg);
	}
}
