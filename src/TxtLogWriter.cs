/*
 * Appends each message as one line to a text file chosen by date, folder and level. WriteLogInfo
 * builds a path prefix in mLogFile, creates the day folder and formats the line. AppendLog then
 * rotates the file once it exceeds LogHelper.LogSize megabytes and appends the line. Open and
 * write errors are swallowed.
 */
using System;
using System.Text;
using System.IO;

namespace Common.Log
{
    /// <summary>
    /// 日志写入
    /// </summary>
    public class TxtLogWriter : ILogWriter
    {
        /// <summary>
        /// Path prefix handed from WriteLogInfo to AppendLog.
        /// </summary>
        private string mLogFile = "";

        public TxtLogWriter()
        {
        }

        /// <summary>
        /// 写log
        /// </summary>
        /// <param name="text"></param>
        /// <param name="err"></param>
        private void AppendLog(String text, ErrLevel err)
        {
            // For a HotTemp Error message this is ...\yyyyMMdd\HotTemp\_Error.log; for Unknown it
            // is ...\yyyyMMdd\Error_Error.log.
            string path = mLogFile + "_" + err.ToString() + ".log";
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                // With LogSize 10 the limit is 10485760 bytes; the check runs before the write, so
                // a file can grow slightly past it.
                if (fi.Length >(LogHelper.LogSize* 1024 * 1024))
                {//大于设置的尺寸清档
                    // Finds the first free numeric suffix after ".log": if _Error.log1 and
                    // _Error.log2 exist, the file becomes _Error.log3.
                    int i = 1;
                    while (true)
                    {
                        if (File.Exists(path + i.ToString()))
                        {
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The rename is outside the try, so a failure propagates out of WriteLogInfo
                    // and the message is lost.
                    fi.MoveTo(path + i.ToString());
                }
            }
            try
            {
                // Append mode creates a missing file; FileShare.ReadWrite lets other readers and
                // writers keep it open.
                using (FileStream fileStream = new FileStream(path, FileMode.Append, FileAccess.Write,  FileShare.ReadWrite ))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        // Each line ends with the write-time timestamp and CRLF, after the AddTime
                        // captured when the message was created.
                        sw.Write(text + " " + DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") + "\r\n");
                        sw.Close();
                    }
                    fileStream.Close();
                }
            }
            catch { }
        }

        public void WriteLogInfo(MsgInfo model)
        {
            mLogFile = "";
            // Year and month are not zero-padded (e.g. March gives "3"), while the day folder is
            // yyyyMMdd.
            string logFile = LogHelper.LogRootPath + "\\Log\\" + DateTime.Now.Year + "\\" + DateTime.Now.Month + "\\" + DateTime.Now.ToString("yyyyMMdd");
            // For a folder enum the prefix stays empty, so the file name starts with "_"; for
            // Unknown the level name becomes the prefix.
            if (model.FileNamePath != PathEnum.Unknown) logFile = logFile + "\\" + model.FileNamePath.ToString();
            else mLogFile = model.ErrLevel.ToString();
            if (!Directory.Exists(logFile))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(logFile);
            }
            // mLogFile is instance state reused across calls and reset at the start and the end, so
            // this writer must only be called from one thread.
            mLogFile = logFile + "\\" + mLogFile;
            // Each level gets its own tag; Test uses mixed case, unlike the others.
            switch (model.ErrLevel)
            {
                case ErrLevel.Info: AppendLog("[INFO] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                case ErrLevel.Debug: AppendLog("[DEBUG] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                case ErrLevel.Warn: AppendLog("[WARN] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                case ErrLevel.Error: AppendLog("[ERROR] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                case ErrLevel.Status: AppendLog("[STATUS] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                case ErrLevel.Test: AppendLog("[Test] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel); break;
                // Throwing here loses this message; the next call starts from a reset mLogFile.
                default: throw new ArgumentOutOfRangeException();
            }
            // Cleared so the next message starts from an empty prefix.
            mLogFile = "";
        }
    }
}
