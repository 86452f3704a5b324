/*
 * Runs an uninstaller in one WPF window: after the user confirms, it kills running copies of the
 * main program and then does the removal on a background task. That task unregisters the control,
 * deletes registry keys, empties the install directory, removes the shortcuts and then removes the
 * uninstaller itself. UnInstallerState drives which panel is visible, and CurrState is read by the
 * close and cancel handlers to block exit while removal runs. The worker thread reaches the UI
 * only through ShowState, ShowLog and ShowProgress, each marshalled with Dispatcher.Invoke. The
 * window is borderless-style draggable through the mouse overrides.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
namespace SetUp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        ///拖动时记录窗体的起始点
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// 标志是否是从最大化状态拖拽的状态
        /// </summary>
        private bool _isMaxToNormalDraging = false;

        /// <summary>
        /// 标志是否是双击标题栏引发的Drag
        /// </summary>
        private bool _isDoubleClick = false;

        /// <summary>
        /// The is draging
        /// </summary>
        private bool _isDraging = false;

        /// <summary>
        /// P/Invoke into the shell. DeleteRegister calls it after the file-type keys are removed,
        /// passing null item pointers.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Handles the time point of the MouseLeftButtonDown event of the window.
        /// By override win Drag to use left mouse button to drag the window. 
        /// Fixed this window must be maximized or what can not be
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The base handler runs first so ordinary element handling still happens before drag
            // tracking starts.
            base.OnMouseLeftButtonDown(e);

            if(e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Position relative to the window. OnMouseMove compares later positions against it
                // to decide whether the motion is a drag or just a click.
                _startPoint = e.GetPosition(null);
                _isDraging = true;
            }
        }

        /// <summary>
        /// Handles the time point of the MouseMove event of the window.
        /// By override window to the function to use the left mouse button to drag the maximized window, restore the original size 
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if(e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this._isDraging)
            {
                Point position = e.GetPosition(null);

                // A drag starts only past the system drag threshold on either axis, so a plain
                // click on the window never moves it.
                if(Math.Abs(position.X - this._startPoint.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - this._startPoint.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    // When _isDoubleClick is set, the movement is swallowed once and the flag is
                    // cleared, so the next threshold crossing drags normally.
                    if(!this._isDoubleClick)
                    {
                        // DragMove on a maximized window would not move it, so the window is
                        // restored to Normal first and _isMaxToNormalDraging marks that
                        // transition.
                        if(this.WindowState == WindowState.Maximized)
                        {
                            this._isMaxToNormalDraging = true;
                            this.WindowState = System.Windows.WindowState.Normal;
                        }

                        // DragMove blocks until the mouse button is released, so the flags below
                        // are reset only after the drag has ended.
                        this.DragMove();
                        this._isMaxToNormalDraging = false;
                        this._isDraging = false;
                    }
                    else
                    {this._isDoubleClick = false;}
                }
            }
        }

        public MainWindow()
        {
            InitializeComponent();
        }


        private string ProductName
        {
            get { return "迈迪通2016Plus"; }
        }
        private string DesktopName
        {
            get { return "迈迪通2016Plus"; }
        }
        private string StandFileName
        {
            get { return "Mdt2016Plus"; }
        }
        private string InstallerPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
        private string CompanyName = "迈迪信息技术有限公司";
        private string WebUrl = "http://www.caldalio.example";

        /// <summary>
        /// The un installer exe name
        /// </summary>
        private string UnInstallerExeName = "卸载.exe";

        /// <summary>
        /// The main exe name
        /// </summary>
        private string MainExeName = "mdb.exe";
        private string FileErrorMsg = "程序正在使用中，停止使用后重新卸载！";

        #region 界面效果
        /// <summary>
        /// Panel states shown by ShowState, in flow order: StartUnInstall at load, UnInstalling
        /// while the task runs, then UnInstallFull or UnInstallError.
        /// </summary>
        private enum UnInstallerState
        {
            StartUnInstall,      // 卸载状态
            UnInstalling,        // 卸载中
            UnInstallFull,        // 卸载完成
            UnInstallError       // 卸载出错
        }

        /// <summary>
        /// Written only inside ShowState on the UI thread. CloseExit and btnCancle_Click read it
        /// there to decide whether the window may close.
        /// </summary>
        private UnInstallerState CurrState;
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "卸载迈迪通";
            imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/mdt_01.png", UriKind.RelativeOrAbsolute));
            // Shows the choose panel first; nothing is removed until btnNext_Click runs.
            ShowState(UnInstallerState.StartUnInstall);
 
        }


        /// <summary>
        /// Expects the document's first node to hold a first child listing file entries and a last
        /// child listing directory entries, each carrying a "name" attribute with a full path.
        /// Files are deleted first, and any failure is ignored per entry.
        /// </summary>
        private void DeleteFile(XmlDocument xmllist)
        {
            XmlNode node = xmllist.FirstChild;
            XmlNodeList nodeList = node.FirstChild.ChildNodes;
            if(nodeList != null && nodeList.Count > 0)
            {
                foreach(XmlNode no in nodeList)
                {
                    string temppath = no.Attributes["name"].Value;
                    this.ShowLog("删除 " + temppath);
                    try
                    {
                        if(System.IO.File.Exists(temppath))
                        {
                            System.IO.File.Delete(temppath);
                        }
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
            XmlNodeList dirnodelist = node.LastChild.ChildNodes;
            // Directories are visited from last to first. Directory.Delete without the recursive
            // flag only removes empty directories, so later entries must be emptied before earlier
            // ones; a non-empty one throws and is skipped.
            for(int i = dirnodelist.Count - 1; i >= 0; i--)
            {
                string temppath = dirnodelist[i].Attributes["name"].Value;
                this.ShowLog("删除 " + temppath);
                try
                {
                    if(System.IO.Directory.Exists(temppath))
                    {
                        System.IO.Directory.Delete(temppath);
                    }
                }
                catch(Exception ex)
                {
                }
            }

        }


        /// <summary>
        /// Clears InstallerPath, the directory the uninstaller runs from. Every subdirectory is
        /// deleted recursively, then each top-level file is deleted.
        /// </summary>
        private void DeleteLastFiles()
        {
            DirectoryInfo info = new DirectoryInfo(this.InstallerPath);
            if(info.GetDirectories().Length > 0)
            {
                DirectoryInfo[] dirs = info.GetDirectories();
                for(int i = 0; i < dirs.Length; i++)
                {
                    ShowLog("删除" + dirs[i].Name);
                    // This recursive delete sits outside any try. A locked file inside a
                    // subdirectory throws out of doUninstall, and btnNext_Click's catch then shows
                    // the error panel with that message.
                    dirs[i].Delete(true);
                }
            }
            if(info.GetFiles().Length > 0)
            {
                FileInfo[] files = info.GetFiles();
                for(int i = 0; i < files.Length; i++)
                {
                    // Unlike directories, a file that cannot be deleted, such as one still in use,
                    // is skipped silently and the loop goes on.
                    try
                    {
                        ShowLog("删除" + files[i].Name);
                        files[i].Delete();
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A directory that has subdirectories only recurses into them and then returns, so its own
        /// files are deleted only when it has no subdirectories. No directory is removed here.
        /// </summary>
        private void DeleteFile(DirectoryInfo info)
        {
            if(info.GetDirectories().Length > 0)
            {
                DirectoryInfo[] dirs = info.GetDirectories();
                for(int i = 0; i < dirs.Length; i++)
                {
                    DeleteFile(dirs[i]);
                }
                return;
            }
            if(info.GetFiles().Length > 0)
            {
                FileInfo[] files = info.GetFiles();
                for(int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        ShowLog("删除" + files[i].Name);
                        files[i].Delete();
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Post-order removal: each subdirectory is emptied and removed before its parent.
        /// DirectoryInfo.Delete() is non-recursive, so a directory that still holds files throws,
        /// the error is swallowed, and the directory stays.
        /// </summary>
        private void DeleteDir(DirectoryInfo info)
        {
            if(info.GetDirectories().Length > 0)
            {
                DirectoryInfo[] dirs = info.GetDirectories();
                for(int i = 0; i < dirs.Length; i++)
                {
                    DeleteDir(dirs[i]);
                }
                try
                {
                    ShowLog("删除" + info.Name);
                    info.Delete();
                }
                catch(Exception ex)
                {
                }

                return;
            }
            else
            {
                try
                {
                    ShowLog("删除" + info.Name);
                    info.Delete();
                }
                catch(Exception ex)
                {
                }
            }
        }

        private void DeleteRegister()
        {
            // 删除activex控件的share中删除对应文件删除
            try
            {
                // Silently unregisters the control, waiting for regsvr32 to finish before the keys
                // below and the control file are deleted.
                Process.Start("regsvr32", " /s /u \"" + this.InstallerPath + "MdActivex.ocx\"").WaitForExit();
            }
            catch(Exception ex)
            {
            }
            // Each registry group sits in its own try, so a missing key in one group does not stop
            // the others. DeleteSubKeyTree(name, true) throws when the key does not exist, so a
            // group of several keys passes false and a missing key does not skip the rest.
            try
            {
                string ActiveX = "MDACTIVEX.MdActivexCtrl.1";
                // The ProgID key of the ActiveX control; passing true means a missing key throws,
                // and the catch skips only this group.
                Registry.ClassesRoot.DeleteSubKeyTree(ActiveX, true);
            }
            catch(Exception ex)
            {
            }

            // delete md
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree("md", true);
            }
            catch(Exception ex)
            {
            }
            // firefo插件删除
            try
            {
                // Plug-in keys in both the 32-bit view under Wow6432Node and the native view are
                // removed, so either registration is cleared.
                string ssubkey = "SOFTWARE\\Wow6432Node\\MozillaPlugins\\@calbevio.com/md-protocol";
                Registry.LocalMachine.DeleteSubKeyTree(ssubkey, false);
                ssubkey = "SOFTWARE\\MozillaPlugins\\@calbevio.com/md-protocol";
                Registry.LocalMachine.DeleteSubKeyTree(ssubkey, false);
            }
            catch(Exception ex)
            {
            }
            // 删除md3插件反注册.md ,.mp注册
            try
            {
                string classroot = "MdPlugin";
                // The extension key and the ProgID it points to are deleted together, so no
                // extension is left pointing at a class key that no longer exists.
                Registry.ClassesRoot.DeleteSubKeyTree(".mp", false);
                Registry.ClassesRoot.DeleteSubKeyTree(classroot, false);
            }
            catch(Exception ex)
            {
            }

            try
            {
                string classroot = "MdModel";
                Registry.ClassesRoot.DeleteSubKeyTree(".md", false);
                Registry.ClassesRoot.DeleteSubKeyTree(".mdz", false);
                Registry.ClassesRoot.DeleteSubKeyTree(classroot, false);
            }
            catch(Exception ex)
            {
            }
            // 删除注册表
            try
            {
                // The entry under Uninstall is what lists the product in the system's installed
                // programs; its key name is StandFileName.
                string uninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + StandFileName;
                Registry.LocalMachine.DeleteSubKeyTree(uninstallKey, true);
            }
            catch(Exception ex)
            {
            }
            // The shell is notified after all keys are removed, so the changed file associations
            // show up without a restart.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Mouse close button. Once removal is finished it runs Deleteme to remove the uninstaller;
        /// while removal is running it refuses; in any other state, the error state included, it
        /// exits immediately.
        /// </summary>
        private void CloseExit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(CurrState == UnInstallerState.UnInstallFull)
            {
                Deleteme();
            }
            else if(CurrState == UnInstallerState.UnInstalling)
            {
                Galrarix.MessageBoxEx.Show("程序正在卸载中，请稍候操作...", "卸载程序", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 点击下一步，执行卸载程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            //取消卸载选项
            if(chkUpdate.IsChecked == true)
            {
                // With the keep option checked, nothing is removed: the main program in the
                // install directory is started and the uninstaller exits.
                string app = this.InstallerPath + MainExeName;
                Process proc = new Process();
                proc.StartInfo.FileName = app;
                proc.StartInfo.Arguments = "";
                proc.Start();
                Environment.Exit(0);
                return;
            }
            // 卸载时检测程序是否还在运行，如果是退出运行
            Process[] procList = Process.GetProcessesByName("mdb");
            // Running copies are killed before any file is deleted, otherwise their loaded files
            // stay locked. Each one is waited for after Kill, since Kill does not wait for the exit.
            // Declining leaves everything untouched.
            if(procList != null && procList.Length > 0)
            {
                // The dialog is modal, and this handler runs on the UI thread, so no removal
                // starts before the user answers.
                if(Galrarix.MessageBoxEx.Show("检测到程序还在运行，是否退出程序并卸载？", "卸载" + this.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    foreach(Process pp in procList)
                    {
                        pp.Kill();
                        pp.WaitForExit();
                    }
                }
                else
                {
                    return;
                }
            }

            // The removal runs off the UI thread so the window keeps repainting. Any exception
            // escaping doUninstall is shown in txtError and switches to the error panel through
            // the dispatcher.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    doUninstall();
                }
                catch(Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtError.Text = ex.Message;
                        this.ShowState(UnInstallerState.UnInstallError);
                        return;
                    }));
                }
            }
            );
        }

        /// <summary>
        /// Runs on the background task. The order is registry, install files, then shortcuts, with
        /// the bar at 10, 60, 80 and 98. An exception from DeleteLastFiles stops the sequence
        /// before the shortcuts are touched.
        /// </summary>
        private void doUninstall()
        {
            ShowState(UnInstallerState.UnInstalling);
            ShowProgress(10);
            this.ShowLog("开始卸载...");
            this.ShowLog("删除注册表...");                   // 注册表删除
            DeleteRegister();
            ShowProgress(60);
            // Each short sleep lets the log line and bar value stay visible before the next step
            // replaces them.
            Thread.Sleep(1 * 300);
            this.ShowLog("删除安装文件...");
            DeleteLastFiles();
            ShowProgress(80);
            Thread.Sleep(1 * 300);
            this.ShowLog("删除快捷方式...");
            try
            {
                // 桌面快捷方式删除
                string appPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" + DesktopName + ".lnk";
                if(File.Exists(appPath))
                {
                    File.Delete(appPath);
                }
                // The whole Start menu folder named after the product is deleted recursively; a
                // failure here, like one for the desktop link, is ignored.
                string startmenu = System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu) + "\\" + this.ProductName + "\\";
                if(Directory.Exists(startmenu))
                {
                    Directory.Delete(startmenu, true);
                }
            }
            catch(Exception ex)
            {
            }

            Thread.Sleep(1 * 300);
            ShowProgress(98);
            this.ShowLog("卸载完成...");
            // Setting UnInstallFull here is what lets CloseExit and UnstallFull go on to Deleteme.
            ShowState(UnInstallerState.UnInstallFull);
            Thread.Sleep(1 * 300);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so when this returns on the worker thread the panel
        /// and CurrState are already updated. Each case sets the visibility of all five panels
        /// explicitly, so a switch never leaves an earlier panel showing.
        /// </summary>
        private void ShowState(UnInstallerState state)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.CurrState = state;
                    switch(state)
                    {
                        case UnInstallerState.StartUnInstall:       // 开始卸载
                            {
                                grid1.Visibility = Visibility.Visible;
                                this.gridchoose.Visibility = Visibility.Visible;
                                this.gridfull.Visibility = Visibility.Hidden;
                                this.gridprogress.Visibility = Visibility.Hidden;
                                this.griderror.Visibility = Visibility.Hidden;
                            }
                            break;
                        case UnInstallerState.UnInstalling:        // 卸载中
                            {
                                grid1.Visibility = Visibility.Hidden;
                                this.gridchoose.Visibility = Visibility.Hidden;
                                this.gridfull.Visibility = Visibility.Hidden;
                                this.gridprogress.Visibility = Visibility.Visible;
                                this.griderror.Visibility = Visibility.Hidden;
                                imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/03.png", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        case UnInstallerState.UnInstallFull:        // 卸载完成
                            {
                                grid1.Visibility = Visibility.Hidden;
                                this.gridchoose.Visibility = Visibility.Hidden;
                                this.gridfull.Visibility = Visibility.Visible;
                                this.gridprogress.Visibility = Visibility.Hidden;
                                this.griderror.Visibility = Visibility.Hidden;
                                imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/04.png", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        case UnInstallerState.UnInstallError:        // 卸载出错
                            {
                                // grid2 is made visible only in the error state; no other case
                                // changes it.
                                grid2.Visibility = Visibility.Visible;
                                grid1.Visibility = Visibility.Hidden;
                                this.gridchoose.Visibility = Visibility.Hidden;
                                this.gridfull.Visibility = Visibility.Hidden;
                                this.gridprogress.Visibility = Visibility.Hidden;
                                this.griderror.Visibility = Visibility.Visible;
                                imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/uninstallerror.png", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                }));
        }

        /// <summary>
        /// Cancel button; it mirrors CloseExit's guard but exits directly in every other state,
        /// completed included, without running Deleteme.
        /// </summary>
        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            if(CurrState == UnInstallerState.UnInstalling)
            {
                Galrarix.MessageBoxEx.Show("程序正在卸载中，请稍候操作...", "卸载程序", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Finish handler; removes the uninstaller itself through Deleteme.
        /// </summary>
        private void UnstallFull(object sender, RoutedEventArgs e)
        {
            Deleteme();
        }

        private void ShowLog(string Log)
        {
            // Invoked through txtTip's dispatcher so the worker thread can post log lines. Each
            // call replaces the text rather than appending, so only the latest step is shown.
            this.txtTip.Dispatcher.Invoke(new Action(() =>
            {
                txtTip.Text = Log;
                return;
            }
            ));
        }

        private void ShowProgress(double value)
        {
            this.Dispatcher.Invoke(new Action(() =>
           {
               pbar.Value = value;
               // The percentage label uses the raw value, so ShowProgress(98) shows "98%".
               txtPercent.Text = value.ToString() + "%";
               return;
           }
            ));
        }

        /// <summary>
        /// Relaunches this executable with the "runas" verb, which asks for elevation. The verb
        /// only takes effect with UseShellExecute true. If the launch fails or the prompt is
        /// declined, the exception is ignored and this instance still exits.
        /// </summary>
        private void ReUnstall(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
            info.UseShellExecute = true;
            info.Verb = "runas";
            try
            {
                Process.Start(info);
            }
            catch(Exception ex)
            {
            }

            Environment.Exit(0);
        }

        private void Quit(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Shared handler for both option radio buttons. It tells them apart by control name and
        /// swaps the background image to match the chosen option.
        /// </summary>
        private void ChkUpdate(object sender, RoutedEventArgs e)
        {
            RadioButton check = sender as RadioButton;
            if(check.Name == "chkUpdate")
            {
                imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/mdt_01.png", UriKind.RelativeOrAbsolute));
            }
            if(check.Name == "chkUnstall")
            {
                imgbj.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/卸载;component/images/mdt_02.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Full path of the uninstaller executable in the install directory, which Deleteme's batch
        /// file deletes.
        /// </summary>
        public string GetUnstallerExePath
        {
            get
            {
                return this.InstallerPath + UnInstallerExeName;
            }
        }

        private void Deleteme()
        {
            // The batch is written in the GB2312 code page, not UTF-8, so non-ASCII file names
            // such as the uninstaller's are stored as bytes the command interpreter can read.
            using(StreamWriter writer = new StreamWriter(InstallerPath + "killme.bat", false, System.Text.Encoding.GetEncoding("gb2312")))
            {
                writer.WriteLine(string.Format(" del \"{0}\" /q", this.GetUnstallerExePath));
                // The batch's last line deletes the batch file itself, so nothing is left behind
                // in the install directory.
                writer.WriteLine(string.Format("del \"{0}\" /q", this.InstallerPath + "killme.bat"));
                writer.Close();
            }
            ProcessStartInfo psi = new ProcessStartInfo(InstallerPath + "killme.bat");
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            // The batch is started hidden and this process exits right after.
            Process.Start(psi);

            System.Environment.Exit(0);
        }
    }
}
