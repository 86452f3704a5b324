/*
 * Tests the CAD adapters against the stub. Each test copies /bin/sleep into a fresh temp folder
 * under a CAD program's process name and runs it, which the stub counts as that program running,
 * and Dispose kills the started processes. The stub keeps one application object per process name
 * inside this test process, so a test can fetch it with GetActiveObject and inspect documents and
 * properties.
 */
using CadAutomation;
using Galrarix.Api;
using Galrarix.CAD;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Galrarix.Tests
{
    /// <summary>
    /// 以 CAD 软件的进程名运行的 sleep 当作正在运行的 CAD 软件
    /// </summary>
    public class CadTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder per test instance keeps copied programs and files apart.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly List<Process> programs = new List<Process>();

        public CadTests()
        {
            Directory.CreateDirectory(dir);
        }

        void StartCad(string processName)
        {
            string program = Path.Combine(dir, processName);
            File.Copy("/bin/sleep", program);
            // The copy must be executable before it can start; this needs a Unix system with
            // /bin/sleep and chmod.
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            // Sleeping 60 seconds keeps the process alive for the test; Dispose ends it earlier.
            programs.Add(Process.Start(program, "60"));
        }

        string NewFile(string name)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, name);
            return file;
        }

        public void Dispose()
        {
            foreach (Process program in programs)
            {
                program.Kill();
                program.WaitForExit();
            }
        }

        [Fact]
        public void FactoryNeedsARunningCadProgramAndGivesItsAdapter()
        {
            // Holds only when no CAD process is already running on the machine.
            NotSupportedException error = Assert.Throws<NotSupportedException>(() => CadFactory.GetCadSoftObj());
            Assert.Contains("未能检测到已经打开的三维CAD软件", error.Message);
            StartCad("cnext");
            Assert.IsType<Catia>(CadFactory.GetCadSoftObj());
        }

        [Fact]
        public void AdapterImportsSavesInItsOwnFormatAndWritesProperties()
        {
            ICadSoftObj ug = new UG_NX();
            Assert.Equal(0, ug.ConnectCad());
            StartCad("ugraf");
            Assert.Equal(1, ug.ConnectCad());
            string step = NewFile("6001.step");
            ug.OpenStep(step);
            ug.SaveAs(null);
            ug.WriteAttributes(new Dictionary<string, string>() { { "材料", "GCr15" } });
            CadApplication ugraf = CadApplication.GetActiveObject("ugraf");
            // SaveAs(null) kept the folder and name but took .prt, and the copy keeps the STEP
            // file's content.
            Assert.Equal(Path.Combine(dir, "6001.prt"), ugraf.ActiveDocument);
            Assert.Equal("6001.step", File.ReadAllText(ugraf.ActiveDocument));
            Assert.Equal("GCr15", ugraf.CustomProperties["材料"]);
        }

        [Fact]
        public void SkuModelOpenInSolidWorksTakesNewProperties()
        {
            string part = NewFile("6001.sldprt");
            DimensionValue dval = new DimensionValue() { Properties = new List<PropertyParamValue>() { new PropertyParamValue() { Name = "材料", Value = "GCr15" } } };
            Assert.Throws<InvalidOperationException>(() => SolidWorks.ReplyModelSw(part, dval));
            StartCad("sldworks");
            SolidWorks.ReplyModelSw(part, dval);
            ChangeAtributes change = new ChangeAtributes();
            // 6201 is not open but 6001 is, since ReplyModelSw opened 6001.sldprt.
            Assert.False(change.CheckOpenTheModel("6201"));
            Assert.True(change.CheckOpenTheModel("6001"));
            change.WriteAtributes(new Dictionary<string, string>() { { "备注", "左侧" } });
            CadApplication sldworks = CadApplication.GetActiveObject("sldworks");
            // Saving onto its own path leaves the document's path unchanged.
            Assert.Equal(part, sldworks.ActiveDocument);
            Assert.Equal("GCr15", sldworks.CustomProperties["材料"]);
            Assert.Equal("左侧", sldworks.CustomProperties["备注"]);
        }
    }
}
