/*
 * Downloads a URL to a file in 8 KB blocks and reports progress through DownloadProgressChanged.
 * WebRequest handles both http: and file: addresses, and DownloadEventArgs turns the counts into a
 * fraction.
 */
using Galrarix.Net.HttpProc;
using System;
using System.IO;
using System.Net;

namespace Galrarix.Net
{
    public class WebAPI
    {
        int timeout;
        bool keepAlive;

        /// <summary>
        /// 下载进度，最后一次的 bytesReceived 等于 totalBytes
        /// </summary>
        public event EventHandler<DownloadEventArgs> DownloadProgressChanged;

        public static WebAPI GetClient(int timeout, bool keepAlive)
        {
            return new WebAPI() { timeout = timeout, keepAlive = keepAlive };
        }

        /// <summary>
        /// 把 http: 或 file: 地址的内容写入文件
        /// </summary>
        public void DownloadFile(string url, string fileName)
        {
            WebRequest request = WebRequest.Create(url);
            request.Timeout = timeout;
            // KeepAlive exists only on HTTP requests; file: requests ignore the setting.
            if (request is HttpWebRequest)
            {
                ((HttpWebRequest)request).KeepAlive = keepAlive;
            }
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            {
                // ContentLength is -1 when the response gives no length.
                long total = response.ContentLength, received = 0;
                using (FileStream output = File.Create(fileName))
                {
                    byte[] buffer = new byte[8192];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        received += count;
                        // Blocks that reach the total are not reported here, so the final event
                        // after the loop is the only one with received equal to total.
                        if (received < total)
                        {
                            OnProgress(received, total);
                        }
                    }
                }
                // An unknown length is reported as the received count, so the last event still
                // reads as complete.
                OnProgress(received, total < 0 ? received : total);
            }
        }

        void OnProgress(long received, long total)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new DownloadEventArgs() { bytesReceived = received, totalBytes = total });
            }
        }
    }
}

namespace Galrarix.Net.HttpProc
{
    public class DownloadEventArgs : EventArgs
    {
        public long bytesReceived { get; set; }
        public long totalBytes { get; set; }

        /// <summary>
        /// 已收到的比例，0 到 1
        /// </summary>
        public double ReceiveProgress
        {
            // E.g. 4096 of 8192 gives 0.5; a zero or negative total gives 1.
            get { return totalBytes > 0 ? (double)bytesReceived / totalBytes : 1.0; }
        }
    }
}
