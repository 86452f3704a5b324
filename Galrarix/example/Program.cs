/*
 * Command-line example that connects to a running CAD program and imports the STEP file given
 * first. It saves that file beside itself in the program's own format and writes the remaining
 * name=value arguments as properties. Any exception prints its message and returns 1.
 */
using Galrarix.CAD;
using System;
using System.Collections.Generic;

namespace Galrarix.Example
{
    /// <summary>
    /// 示例：把 STEP 文件导入正在运行的三维CAD软件，另存为其格式，并写入属性。
    /// 用法：CadExample.exe 文件.step [名称=值 ...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                ICadSoftObj cad = CadFactory.GetCadSoftObj();
                cad.ConnectCad();
                Console.WriteLine("CAD 软件：" + cad.GetType().Name);
                cad.OpenStep(args[0]);
                Console.WriteLine("已导入 " + args[0]);
                cad.SaveAs(null);
                Console.WriteLine("已另存为 " + cad.GetType().Name + " 格式");
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                for (int i = 1; i < args.Length; i++)
                {
                    // Splits at the first '=' only: a=b=c gives a and b=c, a bare name gives an
                    // empty value, and a repeated name keeps its last value.
                    string[] pair = args[i].Split(new[] { '=' }, 2);
                    attributes[pair[0]] = pair.Length > 1 ? pair[1] : "";
                }
                cad.WriteAttributes(attributes);
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    Console.WriteLine("已写入属性 " + pair.Key + " = " + pair.Value);
                }
                return 0;
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
                return 1;
            }
        }
    }
}
