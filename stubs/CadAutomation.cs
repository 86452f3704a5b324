// 替身（stand-in）：三维CAD软件（SolidWorks、CATIA、UG NX、Pro/E Creo）的自动化接口。
// 本机没有这些软件，也没有 COM：以其进程名（sldworks、cnext、ugraf、xtop）运行的任何程序都当作正在运行的
// CAD 软件；它的文档就是文件：打开（文件须存在）、另存（复制文件）、记住写入每个文档的自定义属性、
// 说出打开了哪些文档。状态保存在调用者的进程中。除此之外什么也不做。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CadAutomation
{
    public class CadApplication
    {
        static readonly Dictionary<string, CadApplication> running = new Dictionary<string, CadApplication>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, string>> documents = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 以该进程名运行的 CAD 软件，未运行时返回 null
        /// </summary>
        public static CadApplication GetActiveObject(string processName)
        {
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                return null;
            }
            lock (running)
            {
                CadApplication app;
                if (!running.TryGetValue(processName, out app))
                {
                    app = new CadApplication();
                    running.Add(processName, app);
                }
                return app;
            }
        }

        public string ActiveDocument { get; private set; }

        public IEnumerable<string> OpenDocuments
        {
            get { return documents.Keys; }
        }

        /// <summary>
        /// 当前文档的自定义属性
        /// </summary>
        public IDictionary<string, string> CustomProperties
        {
            get { return documents[ActiveDocument]; }
        }

        /// <summary>
        /// 打开文件并设为当前文档；已打开的文档只被激活
        /// </summary>
        public void OpenDocument(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("文件不存在：" + file, file);
            }
            file = Path.GetFullPath(file);
            if (!documents.ContainsKey(file))
            {
                documents.Add(file, new Dictionary<string, string>());
            }
            ActiveDocument = file;
        }

        /// <summary>
        /// 把当前文档另存为该文件，当前文档随之改名
        /// </summary>
        public void SaveAs(string file)
        {
            file = Path.GetFullPath(file);
            if (string.Equals(file, ActiveDocument, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            File.Copy(ActiveDocument, file, true);
            documents[file] = documents[ActiveDocument];
            documents.Remove(ActiveDocument);
            ActiveDocument = file;
        }
    }
}
