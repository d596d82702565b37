using System.IO;

namespace CoreClassLibrary
{
    /// <summary>
    /// 上傳檔案路徑工具
    /// </summary>
    public class UploadFile
    {
        /// <summary>
        /// 取得不含副檔名的檔名
        /// </summary>
        /// <param name="path">檔案位置 and 檔名</param>
        public static string strFileName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// 取得檔案所在的目錄
        /// </summary>
        /// <param name="path">檔案位置 and 檔名</param>
        public static string strFileDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }
    }
}
