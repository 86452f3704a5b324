/*
 * Configuration in three parts: fixed login-state fields, the user's model-generation settings
 * kept in Settings.Default, and the daily online model quotas read from quotas.xml on the parts
 * service. Each settings setter saves Settings.Default right after the change.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Galrarix.GB.Config
{
    /// <summary>
    /// 登录状态。登录服务不在此重建：这些值是未登录的个人非会员，只有测试自己的赋值会改变它们。
    /// </summary>
    public static class UserConfig
    {
        /// <summary>
        /// 接收文件的临时目录，以路径分隔符结尾
        /// </summary>
        public static string ReceiveFiles = Path.Combine(Path.GetTempPath(), "Galrarix") + Path.DirectorySeparatorChar;
        public static int LoginCompanyID = 0;
        public static bool TempFullCompany = false;
        /// <summary>
        /// 2 为会员，3 为过期会员
        /// </summary>
        public static int State = 0;
        /// <summary>
        /// 1 为个人登录，2 为企业登录
        /// </summary>
        public static int UserType = 1;
        public static bool TempCertifyPerson = false;
    }

    /// <summary>
    /// 用户的生成模型设置，保存在用户范围的 Settings 中
    /// </summary>
    public static class UserSysConfig
    {
        public static CreateModelType GetCreateModelType()
        {
            return Settings.Default.CreateModelType;
        }

        public static void SetCreateModelType(CreateModelType type)
        {
            Settings.Default.CreateModelType = type;
            // Saving in each setter keeps a change across restarts without a separate save step.
            Settings.Default.Save();
        }

        /// <summary>
        /// 模型保存目录，未设置时为“我的文档”下的一个目录
        /// </summary>
        public static string GetSaveModelPath()
        {
            string path = Settings.Default.SaveModelPath;
            // An empty setting falls back to GalrarixModels under My Documents; a stored path is
            // returned as it is.
            return path != "" ? path : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GalrarixModels");
        }

        public static void SetSaveModelPath(string path)
        {
            Settings.Default.SaveModelPath = path;
            Settings.Default.Save();
        }

        /// <summary>
        /// 每次生成模型时是否询问保存目录
        /// </summary>
        public static bool GetIsNeedTipModelSavePath()
        {
            // True means ask for the folder before each model; WinModelSavePath shows the inverse
            // in its check box.
            return Settings.Default.IsNeedTipModelSavePath;
        }

        public static void SetIsNeedTipModelSavePath(bool isNeedTip)
        {
            Settings.Default.IsNeedTipModelSavePath = isNeedTip;
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// 在线时每日可生成的模型数量
    /// </summary>
    public class ModelCount
    {
        public int CompNoVip { get; set; }
        public int PersonVip { get; set; }
        public int PersonNoVip { get; set; }
    }

    public static class SystemConfig
    {
        public static ModelCount GetOnlineModelCount()
        {
            // Always read online, whatever the offline setting.
            XElement count = PartsLibraryClass.Load("quotas.xml", false);
            // Each cast needs its attribute: a missing one makes the explicit int conversion
            // throw, and a non-number throws a FormatException.
            return new ModelCount()
            {
                CompNoVip = (int)count.Attribute("CompNoVip"),
                PersonVip = (int)count.Attribute("PersonVip"),
                PersonNoVip = (int)count.Attribute("PersonNoVip")
            };
        }
    }
}
