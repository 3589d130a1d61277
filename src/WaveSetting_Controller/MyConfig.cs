/*
 * Keeps the last manually entered IP in one text file under the user's application data folder.
 * Read and write errors are swallowed.
 */
using System;
using System.IO;

namespace WaveSetting
{
    /// <summary>
    /// 记住上次手输的 IP：存于用户的应用数据文件夹
    /// </summary>
    public class MyConfig
    {
        private string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WaveSetting", "ManuIP.txt");

        /// <summary>
        /// 上次手输的 IP；没有时为 ""
        /// </summary>
        public string GetManuIP()
        {
            try
            {
                // Any read failure, such as a missing file, falls to the catch and returns "".
                return File.ReadAllText(this.path).Trim();
            }
            catch
            {
                return "";
            }
        }

        public void SaveManuIP(string ip)
        {
            try
            {
                // The folder is created first because writing the file does not create it. A
                // failed save is silently ignored.
                Directory.CreateDirectory(Path.GetDirectoryName(this.path));
                File.WriteAllText(this.path, ip);
            }
            catch
            { }
        }
    }
}
