/*
 * Appends timestamped lines to day-named files in a Log folder under the application's base
 * directory. Ordinary messages go to yyyyMMdd.log and errors go to yyyyMMdd_Error.log, and both go
 * through one private writer.
 */
using System;
using System.IO;

namespace PhoneBook
{
    //日志
    public class LogClass
    {
        /// <summary>
        /// 写入当天的日志文件
        /// </summary>
        /// <param name="message"></param>
        public static void WriteLogFile(string message)
        {
            WriteLine(DateTime.Now.ToString("yyyyMMdd") + ".log", message);
        }

        /// <summary>
        /// 写入当天的错误日志文件
        /// </summary>
        /// <param name="message"></param>
        public static void WriteErrorFile(string message)
        {
            WriteLine(DateTime.Now.ToString("yyyyMMdd") + "_Error.log", message);
        }

        /// <summary>
        /// 在程序目录的Log文件夹中追加一行带时间的记录
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="message"></param>
        private static void WriteLine(string fileName, string message)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // write costs little. It also makes the first write of a run work on a fresh install.
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
