/*
 * Adapters for CAD programs: each subclass gives CadSoftObj a process name and a file extension,
 * and CadSoftObj attaches to the running program through CadAutomation. ConnectCad must run first,
 * since it sets the cadApp that every other call uses. SolidWorks.ReplyModelSw and ChangeAtributes
 * use the internal WriteAndSave to put a Sku's properties into a SolidWorks part and save it.
 */
using CadAutomation;
using Galrarix.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galrarix.CAD
{
    public interface ICadSoftObj
    {
        /// <summary>
        /// CAD 软件正在运行并已连接时返回 1，否则返回 0
        /// </summary>
        int ConnectCad();

        /// <summary>
        /// 导入 STEP 文件
        /// </summary>
        void OpenStep(string file);

        /// <summary>
        /// 把打开的文档另存为该文件；null 为导入文件旁的同名文件，扩展名为 CAD 软件自己的
        /// </summary>
        void SaveAs(string file);

        /// <summary>
        /// 把每一对写为打开文档的自定义属性
        /// </summary>
        void WriteAttributes(Dictionary<string, string> attributes);
    }

    /// <summary>
    /// 通过 CAD 软件的自动化接口连接以其进程名运行的软件
    /// </summary>
    public abstract class CadSoftObj : ICadSoftObj
    {
        readonly string processName;
        readonly string extension;
        /// <summary>
        /// Null until ConnectCad finds the program; it is internal so ChangeAtributes can list the
        /// open documents.
        /// </summary>
        internal CadApplication cadApp;

        protected CadSoftObj(string processName, string extension)
        {
            this.processName = processName;
            this.extension = extension;
        }

        public int ConnectCad()
        {
            cadApp = CadApplication.GetActiveObject(processName);
            return cadApp == null ? 0 : 1;
        }

        public void OpenStep(string file)
        {
            cadApp.OpenDocument(file);
        }

        public void SaveAs(string file)
        {
            // With null, only the active document's extension is swapped, e.g. D:\m\6001.step with
            // .prt becomes D:\m\6001.prt.
            cadApp.SaveAs(file ?? Path.ChangeExtension(cadApp.ActiveDocument, extension));
        }

        public void WriteAttributes(Dictionary<string, string> attributes)
        {
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                // The indexer overwrites a property of the same name instead of adding a second
                // one.
                cadApp.CustomProperties[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// 打开（或激活）文件，写入属性并保存
        /// </summary>
        internal void WriteAndSave(string file, Dictionary<string, string> attributes)
        {
            // Opening first makes the file the active document, so the properties and the save
            // both go to it.
            cadApp.OpenDocument(file);
            WriteAttributes(attributes);
            SaveAs(file);
        }
    }

    public class SolidWorks : CadSoftObj
    {
        public SolidWorks() : base("sldworks", ".sldprt")
        {
        }

        /// <summary>
        /// 在 SolidWorks 中打开特征模型，写入规格的属性并保存
        /// </summary>
        public static void ReplyModelSw(string file, DimensionValue dval)
        {
            SolidWorks sw = new SolidWorks();
            // The connection is checked before any file is touched, so a missing SolidWorks throws
            // without changes.
            if (sw.ConnectCad() != 1)
            {
                throw new InvalidOperationException("系统未检测到SolidWorks，请打开SolidWorks软件！");
            }
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (PropertyParamValue pvp in dval.Properties)
            {
                // Repeated property names keep the last value.
                attributes[pvp.Name] = pvp.Value;
            }
            sw.WriteAndSave(file, attributes);
        }
    }

    public class Catia : CadSoftObj
    {
        public Catia() : base("cnext", ".CATPart")
        {
        }
    }

    public class UG_NX : CadSoftObj
    {
        public UG_NX() : base("ugraf", ".prt")
        {
        }
    }

    public class ProE_Creo : CadSoftObj
    {
        /// <summary>
        /// Creo uses .prt like UG NX; the two are told apart only by process name.
        /// </summary>
        public ProE_Creo() : base("xtop", ".prt")
        {
        }
    }

    /// <summary>
    /// 修改 SolidWorks 中已打开的规格模型的属性
    /// </summary>
    public class ChangeAtributes
    {
        readonly SolidWorks sw = new SolidWorks();
        string document;

        /// <summary>
        /// SolidWorks 是否打开了以该规格命名的文档
        /// </summary>
        public bool CheckOpenTheModel(string skuName)
        {
            // Matches on the file name without extension, ignoring case, so 6001 finds
            // ...\6001.SLDPRT; no connection also gives null.
            document = sw.ConnectCad() == 1 ? sw.cadApp.OpenDocuments.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x).Equals(skuName, StringComparison.OrdinalIgnoreCase)) : null;
            return document != null;
        }

        public void WriteAtributes(Dictionary<string, string> attributes)
        {
            // Writes to the document found by the last CheckOpenTheModel, which must have returned
            // true.
            sw.WriteAndSave(document, attributes);
        }
    }
}
