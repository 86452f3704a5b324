/*
 * Tests the parts data readers against a static HTTP server that stands in for the parts service.
 * The server is a python3 child process serving the data folder on a free loopback port. The
 * online reads are compared with the offline ones, and the model download is compared byte for
 * byte with the served file. Other tests cover an unreachable service, download progress events
 * and the daily model quota. Settings.Default.PartsServiceUrl is shared state: each test sets it
 * before calling the readers, and StartPartsService must run before any online read.
 */
using Galrarix.Api;
using Galrarix.GB.Config;
using Galrarix.Net;
using Galrarix.Net.HttpProc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Galrarix.Tests
{
    public class PartsDataTests : IDisposable
    {
        /// <summary>
        /// The served folder, and also where the expected model bytes are read from.
        /// </summary>
        static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        Process server;

        /// <summary>
        /// 在回环地址上启动零件服务的替身（静态文件服务器），并让设置指向它
        /// </summary>
        void StartPartsService()
        {
            int port = FreePort();
            server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory \"" + DataDir + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            Settings.Default.PartsServiceUrl = "http://127.0.0.1:" + port + "/";
            // Polls up to 100 times, 100 ms apart, so it waits about ten seconds; if no connection
            // succeeds, it returns anyway and the test goes on.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, and stopping the listener leaves that
        /// port with nothing listening on it.
        /// </summary>
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Tests that never start the server leave this null, so there is nothing to kill.
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void ProductReadOnlineIsTheOneReadOffline()
        {
            StartPartsService();
            PartsProductObj online = PartsLibraryInterfaceData.GetProductInfo(1001);
            PartsProductObj offline = PartsLibraryLocalData.GetProductInfo(1001);
            Assert.Equal("深沟球轴承", online.Name);
            // Both model flags are expected to be true online, whatever the offline object holds.
            Assert.Equal(new object[] { offline.ID, offline.Name, offline.CompName, offline.Domain, offline.CIDName, true, true },
                new object[] { online.ID, online.Name, online.CompName, online.Domain, online.CIDName, online.IsExistsSwModel, online.IsExistsStepModel });
            Assert.Equal(2, PartsLibraryInterfaceData.GetCompanyInfo(online.Domain).JoinLevel);
            Assert.Null(PartsLibraryInterfaceData.GetCompanyInfo("none"));
            Assert.Equal(0, Company.GetInfo(2, DataLevel.Normal).JoinLevel);
            Assert.Equal(3, SystemConfig.GetOnlineModelCount().PersonNoVip);
            Assert.NotNull(AppUtility.GetImageByUrl(PartsLibraryInterfaceData.GetYBTList(1001)[1]));
            Assert.NotNull(AppUtility.GetImageByUrl(InterfaceUrl.ILogo + "cGtnL3dhaXhpbmc=_1001.png"));

            // Product 1002 has a single SKU, so a model is built without any choices, and its URL
            // points into the served models folder.
            DimensionValue dval = ProdLib.BuildFeatureModel(new ConfigEntity() { ProdID = 1002 }, false);
            string file = Path.GetTempFileName();
            WebAPI.GetClient(15000, false).DownloadFile(dval.ModelUrl, file);
            Assert.Equal(File.ReadAllBytes(Path.Combine(DataDir, "models", "1002_M8x30.zip")), File.ReadAllBytes(file));
        }

        [Fact]
        public void CompanyIsUnknownWhenTheServiceCannotBeReached()
        {
            // Nothing listens on a freshly freed port, so every request fails: the company lookup
            // yields null while the product lookup throws.
            Settings.Default.PartsServiceUrl = "http://127.0.0.1:" + FreePort() + "/";
            Assert.Null(PartsLibraryInterfaceData.GetCompanyInfo("bearing"));
            Assert.Throws<WebException>(() => PartsLibraryInterfaceData.GetProductInfo(1001));
        }

        [Fact]
        public void DownloadProgressRisesToTheTotal()
        {
            string source = Path.GetTempFileName(), file = Path.GetTempFileName();
            // A file: URI of a 100000-byte local file drives the download client without any
            // server.
            File.WriteAllBytes(source, new byte[100000]);
            List<DownloadEventArgs> progress = new List<DownloadEventArgs>();
            WebAPI client = WebAPI.GetClient(15000, false);
            client.DownloadProgressChanged += (sender, e) => progress.Add(e);
            client.DownloadFile(new Uri(source).AbsoluteUri, file);
            Assert.True(progress.Count > 1);
            Assert.True(progress[0].ReceiveProgress < progress[1].ReceiveProgress);
            DownloadEventArgs last = progress[progress.Count - 1];
            Assert.Equal(100000, last.totalBytes);
            Assert.Equal(last.totalBytes, last.bytesReceived);
            Assert.Equal(1.0, last.ReceiveProgress);
            Assert.Equal(100000, new FileInfo(file).Length);
        }

        [Fact]
        public void QuotaCountsTodaysModels()
        {
            // Finds the smallest limit that still allows a model given today's existing log, so
            // the test holds however many models were logged before. For example, with 2 already
            // logged, limits 1 and 2 fail and the loop stops at 3; after one Add, 3 is refused and
            // 4 allowed.
            int limit = 1;
            while (!ModelLog.IsCanCreateModel(limit))
            {
                limit++;
            }
            ModelLog.Add(1002, "M8x30");
            Assert.False(ModelLog.IsCanCreateModel(limit));
            Assert.True(ModelLog.IsCanCreateModel(limit + 1));
        }
    }
}
