/*
 * Reads the parts data as XML from one source, addressed as a URL ending in /: a local data folder
 * when offline or the parts service URL when online. Products live at products/<id>.xml and
 * companies in companies.xml. PartsProductObj and PartsCompanyObj build objects from those
 * elements, and the two static facades pick the online or local source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Galrarix
{
    public enum DataLevel
    {
        Normal
    }

    public static class PartsLibraryClass
    {
        /// <summary>
        /// 离线时读取本地数据目录，在线时读取零件服务
        /// </summary>
        public static bool IsOffLine { get; set; }

        public static bool IsOnLineData
        {
            get { return !IsOffLine; }
        }

        /// <summary>
        /// 数据源地址，以 / 结尾：离线为本地数据目录的 file: 地址，在线为零件服务地址
        /// </summary>
        internal static string DataSource(bool isOffLine)
        {
            string source = isOffLine
                ? new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Default.LocalDataPath) + Path.DirectorySeparatorChar).AbsoluteUri
                : Settings.Default.PartsServiceUrl;
            // The service URL may be stored without a slash; one is added so relative paths can be
            // appended.
            return source.EndsWith("/") ? source : source + "/";
        }

        internal static XElement Load(string file, bool isOffLine)
        {
            // XDocument.Load accepts file: and http: URLs alike.
            return XDocument.Load(DataSource(isOffLine) + file).Root;
        }

        internal static XElement LoadProduct(int id, bool isOffLine)
        {
            return Load("products/" + id + ".xml", isOffLine);
        }
    }

    public class PartsProductObj
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string CompName { get; set; }
        public string Domain { get; set; }
        public string CIDName { get; set; }
        public bool IsExistsSwModel { get; set; }
        public bool IsExistsStepModel { get; set; }

        internal static PartsProductObj Load(int id, bool isOffLine)
        {
            XElement product = PartsLibraryClass.LoadProduct(id, isOffLine);
            // ID must be present, since the int cast throws otherwise; missing text attributes
            // become empty and missing model flags false.
            return new PartsProductObj()
            {
                ID = (int)product.Attribute("ID"),
                Name = (string)product.Attribute("Name") ?? "",
                CompName = (string)product.Attribute("CompName") ?? "",
                Domain = (string)product.Attribute("Domain") ?? "",
                CIDName = (string)product.Attribute("CIDName") ?? "",
                IsExistsSwModel = (bool?)product.Attribute("SwModel") ?? false,
                IsExistsStepModel = (bool?)product.Attribute("StepModel") ?? false
            };
        }
    }

    public class PartsCompanyObj
    {
        public int JoinLevel { get; set; }

        /// <summary>
        /// 从零件服务的企业列表中按属性查找企业，找不到或取不到时返回 null
        /// </summary>
        internal static T Find<T>(string key, string value) where T : PartsCompanyObj, new()
        {
            XElement company;
            try
            {
                // Always looks online and compares the chosen attribute as text; the first match
                // wins.
                company = PartsLibraryClass.Load("companies.xml", false).Elements("Company").FirstOrDefault(x => (string)x.Attribute(key) == value);
            }
            catch (WebException)
            {
                // Only a failed web request gives null; other errors, such as unreadable XML,
                // still throw.
                return null;
            }
            // JoinLevel is required on a matching company; the int cast throws without it.
            return company == null ? null : new T() { JoinLevel = (int)company.Attribute("JoinLevel") };
        }
    }

    public class Company : PartsCompanyObj
    {
        public static Company GetInfo(int companyId, DataLevel level)
        {
            return Find<Company>("ID", companyId.ToString());
        }
    }

    /// <summary>
    /// 零件服务上的数据
    /// </summary>
    public static class PartsLibraryInterfaceData
    {
        public static PartsCompanyObj GetCompanyInfo(string domain)
        {
            return PartsCompanyObj.Find<PartsCompanyObj>("Domain", domain);
        }

        public static PartsProductObj GetProductInfo(int id)
        {
            return PartsProductObj.Load(id, false);
        }

        /// <summary>
        /// 产品预览图的地址
        /// </summary>
        public static List<string> GetYBTList(int id)
        {
            string source = PartsLibraryClass.DataSource(false);
            // Each Image element holds a path relative to the online source, e.g. img/1.png
            // becomes the service URL plus img/1.png.
            return PartsLibraryClass.LoadProduct(id, false).Elements("Image").Select(x => source + x.Value).ToList();
        }
    }

    /// <summary>
    /// 本地数据目录中的数据
    /// </summary>
    public static class PartsLibraryLocalData
    {
        public static PartsProductObj GetProductInfo(int id)
        {
            return PartsProductObj.Load(id, true);
        }
    }
}
