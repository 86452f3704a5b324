/*
 * Shared helpers: a message box wrapper, lenient conversions, an image download that returns null
 * on failure, and the logo URL. ModelLog is a per-user text file that records each generated model
 * with the day's date, so IsCanCreateModel can count today's lines against a limit.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;

namespace Galrarix
{
    public enum IsHasComp
    {
        HasComp,
        NoComp
    }

    /// <summary>
    /// 生成模型的类型，编号 1 到 6 与菜单的 Tag 一致
    /// </summary>
    public enum CreateModelType
    {
        SolidWorksModel = 1,
        StepModel = 2,
        Catia = 3,
        UG = 4,
        ProE = 5,
        ChangeFileOnly = 6
    }

    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }
    }

    public static class MdConvert
    {
        public static int ToInt32(object value, int defaultValue)
        {
            int result;
            // E.g. 12 or "12" give 12, while "1.5", "abc" or null give the default.
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        public static string ToString(object value, string defaultValue)
        {
            // DBNull gets the default, the same as null.
            return value == null || value == DBNull.Value ? defaultValue : value.ToString();
        }
    }

    public static class AppUtility
    {
        /// <summary>
        /// 下载图片，取不到时返回 null
        /// </summary>
        public static System.Drawing.Image GetImageByUrl(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Any failure, whether in the download or in decoding the bytes, ends in null.
                    return System.Drawing.Image.FromStream(new MemoryStream(client.DownloadData(url)));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class InterfaceUrl
    {
        public static string ILogo
        {
            get { return PartsLibraryClass.DataSource(false) + "logo/"; }
        }
    }

    /// <summary>
    /// 模型生成记录，用于每日模型数量限制
    /// </summary>
    public static class ModelLog
    {
        /// <summary>
        /// One file per user under the roaming application data folder.
        /// </summary>
        static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galrarix", "modellog.txt");

        public static void Add(int productId, string skuName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            // Each line is the date, a tab, the product ID, a tab and the Sku name.
            File.AppendAllText(LogFile, Today() + productId + "\t" + skuName + Environment.NewLine);
        }

        /// <summary>
        /// 今天生成的模型少于 limit 个时返回 true
        /// </summary>
        public static bool IsCanCreateModel(int limit)
        {
            int count = 0;
            string today = Today();
            if (File.Exists(LogFile))
            {
                foreach (string line in File.ReadLines(LogFile))
                {
                    // The prefix includes the tab, so only lines with today's full date count.
                    if (line.StartsWith(today))
                    {
                        count++;
                    }
                }
            }
            // A limit of 0 or less never allows a model.
            return count < limit;
        }

        static string Today()
        {
            // Uses the local date in a fixed yyyy-MM-dd form so lines compare as text.
            return DateTime.Today.ToString("yyyy-MM-dd") + "\t";
        }
    }
}
