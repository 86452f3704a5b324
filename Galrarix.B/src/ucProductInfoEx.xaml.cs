/*
 * Shows one product's details and turns a chosen specification into a CAD model. Loading runs on a
 * background task that fetches company info, full product data, selectable parameters and preview
 * images, and sends each UI change through the dispatcher; each parameter change filters the
 * options again through the same library call. The create button checks account rights and quota,
 * builds a dimension value from the chosen parameters and downloads its model package on another
 * task. The download progress handler sets a flag that a one-second timer polls on the UI thread;
 * the timer then opens the package either as a SolidWorks feature model or as a STEP file for the
 * selected CAD program. The creation type lives in a field and is mirrored in the button text, the
 * menu check marks and the user's saved setting.
 */
using ICSharpCode.SharpZipLib.Zip;
using Galrarix.Api;
using Galrarix.CAD;
using Galrarix.GB.Config;
using Galrarix.Net;
using Galrarix.Net.HttpProc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Galrarix.B
{
	public partial class ucProductInfoEx : UserControl
	{
		/// <summary>
		/// Set by the owner; NoComp keeps the company row hidden, both on load and after the
		/// product is bound.
		/// </summary>
		public IsHasComp loadType;
		/// <summary>
		/// Polls IsDownFull once a second. It is started in the constructor, on load and before
		/// each download, and stopped on unload or once a finished download is handled.
		/// </summary>
		readonly DispatcherTimer timerChkfull = new DispatcherTimer();
		/// <summary>
		/// Decides both the downloaded package name and how the finished package is opened; written
		/// by ShowCreateType and SetEnabledCreateBtn.
		/// </summary>
		CreateModelType createType;
		public PartsProductObj GetPro;
		/// <summary>
		/// Company of the product, looked up by its domain. A JoinLevel above 1 lets the create
		/// click skip the quota check.
		/// </summary>
		PartsCompanyObj ProdHasComp;
		bool IsExistsSwModel;
		bool isExistsStepModel;
		/// <summary>
		/// True only while the current parameter selection resolves to a SKU; both the create
		/// button and the type menu refuse to act without it.
		/// </summary>
		bool IsCanCreateModel;
		/// <summary>
		/// Written from the download progress callback and read by the timer tick on the UI thread.
		/// </summary>
		bool IsDownFull = false;
		/// <summary>
		/// Relative file name of the last downloaded package; set by the download task and cleared
		/// once the package has been opened.
		/// </summary>
		string ModelZipPath = "";
		/// <summary>
		/// Quota limits, fetched on the first authority check and reused afterwards.
		/// </summary>
		ModelCount modelcount;
		/// <summary>
		/// Built fresh on each create click; the open methods append extra properties to it before
		/// attributes are written.
		/// </summary>
		DimensionValue CurrDimensionVal;

		#region 构造函数
		public ucProductInfoEx()
		{
			InitializeComponent();
			// Shows the saved creation type on the button and in createType without touching the
			// menu check marks (isNeedChk is false).
			ShowCreateType(((int)UserSysConfig.GetCreateModelType()).ToString(), "", false);

			timerChkfull.Interval = new System.TimeSpan(0, 0, 1);
			timerChkfull.Tick += new EventHandler(ChkModelIsFull);
			timerChkfull.Start();
			this.Loaded += new RoutedEventHandler(LoadData);
			this.Unloaded += (s, e) => timerChkfull.Stop();
		}

		#endregion
		#region 方法

		void ChkModelIsFull(object sender, EventArgs e)
		{
			// Stopping the timer and clearing the flag first means later ticks do nothing while
			// the dialogs below are open.
			if (IsDownFull)
			{
				timerChkfull.Stop();
				IsDownFull = false;
				if (createType != CreateModelType.SolidWorksModel)//保存为step文件后完成操作
				{
					OpenStpModel();
				}
				else
				{
					OpenSwModel();
				}
			}
		}
		/// <summary>
		/// 获取一个临时解压路径
		/// </summary>
		/// <returns>返回临时解压路径</returns>
		private string GetTempExtractPath()
		{
			// A new GUID folder under the receive directory keeps each extraction separate. A
			// failure to create it is ignored, so any problem shows up during extraction.
			string extractPath = UserConfig.ReceiveFiles + System.Guid.NewGuid().ToString() + "\\";
			try
			{
				Directory.CreateDirectory(extractPath);
			}
			catch (System.Exception)
			{
			}
			return extractPath;
		}
		void OpenStpModel()
		{
			string extractPath = GetTempExtractPath();
			try
			{
				FastZip fz = new FastZip();
				//解压制定模型包
				fz.ExtractZip(ModelZipPath, extractPath, "");
				DirectoryInfo di = new DirectoryInfo(extractPath);
				// Only the first extracted file is used.
				if (di.GetFiles().Length > 0)
				{
					FileInfo fi = di.GetFiles()[0];
					string sourceFile = extractPath + fi.Name;
					//弹出保存文件对话框
					string saveFile = GetUserSavePath();
					if (saveFile != "")
					{
						//拷贝文件
						string desFileName = saveFile + txtCreateSize.Text + fi.Extension;
						File.Copy(sourceFile, desFileName, true);
						fi.Delete();
						//修改拷贝后模型
						AddMorePropetrys(ref CurrDimensionVal);
						Dictionary<string, string> paramvals = new Dictionary<string, string>();
						foreach (PropertyParamValue pvp in CurrDimensionVal.Properties)
						{
							paramvals.Add(pvp.Name, pvp.Value);
						}
						string msg = "";
						ICadSoftObj softObj = null;
						switch (createType)
						{
							case CreateModelType.Catia:
								softObj = new Catia();
								msg = "系统未检测到Catia，请打开Catia软件！";
								break;
							case CreateModelType.UG:
								softObj = new UG_NX();
								msg = "系统未检测到UG，请打开UG软件！";
								break;
							case CreateModelType.ProE:
								softObj = new ProE_Creo();
								msg = "系统未检测到ProE，请打开ProE软件！";
								break;
							case CreateModelType.ChangeFileOnly:
								FileInfo fi2 = new FileInfo(desFileName);
								// Offers a .step save dialog seeded with the copied file's name
								// minus its extension. Cancelling leaves the copy where it was
								// written.
								string savename = GetSaveStepDirName(fi2.Name.Substring(0, fi2.Name.LastIndexOf('.')), saveFile);
								if (savename != "")
								{
									File.Move(fi2.FullName, savename);
									System.Diagnostics.Process.Start("explorer", "/select," + savename);
								}
								// Returns before any CAD connection; the finally block still
								// removes the extraction folder and the package.
								return;
							case CreateModelType.StepModel:
								ChangeAtributes ca = new ChangeAtributes();
								// If CheckOpenTheModel reports the SKU as already open, only its
								// attributes are written. Otherwise the STEP file is opened in
								// SolidWorks like the other programs.
								if (ca.CheckOpenTheModel(CurrDimensionVal.SkuName))
								{
									ca.WriteAtributes(paramvals);
									return;
								}
								else
								{
									softObj = new SolidWorks();
									msg = "系统未检测到SolidWorks，请打开SolidWorks软件！";
									break;
								}
						}
						// ConnectCad returning 1 counts as connected. The file is then opened,
						// saved, given the attributes and recorded in ModelLog, which
						// JudgeAuthority consults.
						if (softObj.ConnectCad() == 1)
						{
							softObj.OpenStep(desFileName);
							softObj.SaveAs(null);
							softObj.WriteAttributes(paramvals);
							ModelLog.Add(GetPro.ID, txtCreateSize.Text);
						}
						else
						{
							MessageBoxEx.Show(msg, "生成中间格式模型", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
					}
				}
				else
					MessageBoxEx.Show("未找到模型文件", "生成中间格式模型", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			catch (System.Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "生成step模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			finally
			{
				//删除临时文件
				try
				{
					// Runs on every path, early returns included. Cleanup errors are ignored, and
					// ModelZipPath is cleared either way.
					Directory.Delete(extractPath, true);
					File.Delete(ModelZipPath);
				}
				catch (System.Exception)
				{
				}
				ModelZipPath = "";
			}
		}
		/// <summary>
		/// Returns the full path picked in the dialog, or "" when it is cancelled.
		/// </summary>
		string GetSaveStepDirName(string FileName, string InitializeDir)
		{
			System.Windows.Forms.SaveFileDialog _SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			_SaveFileDialog.InitialDirectory = InitializeDir;
			_SaveFileDialog.Filter = "中间模型（*.step）|*.step";
			_SaveFileDialog.Title = "请选择中间格式文件存放的位置";
			_SaveFileDialog.FileName = FileName;
			if (_SaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				return _SaveFileDialog.FileName;
			}
			return "";
		}
		/// <summary>
		/// The save path is asked for before anything is extracted, so a cancelled dialog leaves
		/// the package in place. GetModelFileName removes the extraction folder on success; after
		/// a failure it is removed here with the package.
		/// </summary>
		void OpenSwModel()
		{
			if (GetUserSavePath() == "")
			{
				return;
			}
			string extractPath = GetTempExtractPath();
			try
			{
				FastZip fz = new FastZip();
				//解压制定模型包
				fz.ExtractZip(ModelZipPath, extractPath, "");
				string openFile = GetModelFileName(extractPath);
				if (openFile != "")
				{
					AddMorePropetrys(ref CurrDimensionVal);
					// ReplyModelSw gets the file copied into the save-model folder and the
					// dimension value with the appended properties.
					SolidWorks.ReplyModelSw(openFile, CurrDimensionVal);
					ModelLog.Add(GetPro.ID, txtCreateSize.Text);
				}
				else
					MessageBoxEx.Show("未找到对应的模型文件！", "生成sw特征模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			catch (System.Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "生成sw特征模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			//删除临时文件
			try
			{
				File.Delete(ModelZipPath);
				if (Directory.Exists(extractPath))
					Directory.Delete(extractPath, true);
			}
			catch (System.Exception)
			{
			}
			ModelZipPath = "";
		}
		//判断当前模型是否允许生
		bool JudgeAuthority()
		{
			// The quota applies only to online data; offline always passes. Companies with
			// JoinLevel below 1 use CompNoVip. For personal accounts, state 2 uses PersonVip, and
			// other states use PersonVip when temporarily certified, otherwise PersonNoVip. State
			// 3 is not checked here.
			if (PartsLibraryClass.IsOnLineData)
			{
				if (modelcount == null)
				{
					// Loaded once for this control and reused on later clicks.
					modelcount = SystemConfig.GetOnlineModelCount();
				}
				if (UserConfig.UserType == 2)//企业登录
				{
					Company comp = Company.GetInfo(UserConfig.LoginCompanyID, DataLevel.Normal);
					//非会员用户限制下载
					if (comp.JoinLevel < 1 && !ModelLog.IsCanCreateModel(modelcount.CompNoVip))
					{
						return false;
					}
				}
				else //个人登录
				{
					//忘记用户每次删除缓存，重新登录为个人登录,除了过期会员
					if (UserConfig.State != 3)
					{
						if (UserConfig.State != 2)//非会员
						{
							if (UserConfig.TempCertifyPerson)
							{
								//个人认证
								if (!ModelLog.IsCanCreateModel(modelcount.PersonVip))
								{
									return false;
								}
							}
							else if (!ModelLog.IsCanCreateModel(modelcount.PersonNoVip))
							{
								return false;
							}
						}
						else if (!ModelLog.IsCanCreateModel(modelcount.PersonVip))
						{
							return false;   //会员
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Each create click builds a new dimension value, so these five names are added once per
		/// model.
		/// </summary>
		void AddMorePropetrys(ref DimensionValue CurrDimensionVal)
		{
			CurrDimensionVal.Properties.Add(new PropertyParamValue() { Name = "生产厂家", Value = GetPro.CompName });
			CurrDimensionVal.Properties.Add(new PropertyParamValue() { Name = "名称", Value = GetPro.Name });
			CurrDimensionVal.Properties.Add(new PropertyParamValue() { Name = "规格", Value = txtCreateSize.Text });
			CurrDimensionVal.Properties.Add(new PropertyParamValue() { Name = "设计", Value = "模型工坊" });
			CurrDimensionVal.Properties.Add(new PropertyParamValue() { Name = "编码", Value = "" });
		}
		/// <summary>
		/// 在特征包中寻找模型文件
		/// </summary>
		/// <returns>返回模型文件名称，如果未找到则返回空字符串</returns>
		string GetModelFileName(string ExtractDir)
		{
			// Three layouts are handled. A single file is renamed to the spec text. A set with an
			// .sldasm renames the assembly and keeps the other names. Otherwise the part named
			// SourceFileName + ".sldprt" (case ignored) is renamed and the rest are lowercased.
			// Any other set returns "".
			DirectoryInfo dir = new DirectoryInfo(ExtractDir);
			string openFile = "";
			List<FileInfo> fileList = dir.GetFiles().ToList();
			string SaveModelPath = UserSysConfig.GetSaveModelPath();
			if (SaveModelPath.EndsWith("\\") == false)
			{
				SaveModelPath = SaveModelPath + "\\";
			}
			if (fileList.Count > 0)
			{
				if (fileList.Count == 1)//裁剪后单文件
				{
					// For example, spec "M8x20" and a file "x.SLDPRT" give SaveModelPath +
					// "M8x20.SLDPRT"; the extension keeps its case.
					openFile = SaveModelPath + txtCreateSize.Text + fileList[0].Extension;
					fileList[0].CopyTo(openFile, true);
					fileList[0].Delete();
				}
				else
				{
					FileInfo asmFile = fileList.Find(x => x.Name.ToLower().EndsWith(".sldasm"));
					if (asmFile != null)
					{
						foreach (FileInfo item in fileList)
						{
							if (item.Name == asmFile.Name)
							{
								openFile = SaveModelPath + txtCreateSize.Text + asmFile.Extension;
								item.CopyTo(openFile, true);
							}
							else
							{
								item.CopyTo(SaveModelPath + item.Name, true);
							}
							item.Delete();
						}
					}
					else
					{
						//找出临时文件
						FileInfo prtFile = fileList.Find(x => x.Name.ToLower() == CurrDimensionVal.SourceFileName.ToLower() + ".sldprt");
						if (prtFile != null)
						{
							foreach (FileInfo item in fileList)
							{
								if (item.Name.ToLower() == prtFile.Name.ToLower())
								{
									openFile = SaveModelPath + txtCreateSize.Text + prtFile.Extension;
									item.CopyTo(openFile, true);
								}
								else
								{
									item.CopyTo(SaveModelPath + item.Name.ToLower(), true);
								}
								item.Delete();
							}
						}
					}
				}
			}
			// Reached only when no copy throws. After an exception, OpenSwModel removes the folder
			// instead.
			Directory.Delete(ExtractDir, true);
			return openFile;
		}
		/// <summary>
		/// 获取用户保存文件路径
		/// </summary>
		/// <returns></returns>
		string GetUserSavePath()
		{
			string savePath = "";
			// With no prompt wanted, the configured folder is created if missing and given a
			// trailing backslash, and any failure yields "". Otherwise the dialog's path is
			// returned as typed, or "" on cancel. Callers treat "" as cancel.
			if (!UserSysConfig.GetIsNeedTipModelSavePath())
			{
				savePath = UserSysConfig.GetSaveModelPath();
				try
				{
					if (!Directory.Exists(savePath))
					{
						Directory.CreateDirectory(savePath);
					}
					if (!savePath.EndsWith("\\"))
						savePath += "\\";
				}
				catch (System.Exception)
				{
					savePath = "";
				}
			}
			else
			{
				WinModelSavePath saveWin = new WinModelSavePath();
				var res = saveWin.ShowDialog();
				if (res == true)//点击确定
				{
					savePath = saveWin.SavePath;
				}
			}
			return savePath;
		}
		void LoadData(object sender, RoutedEventArgs e)
		{
			// Restarts the timer stopped by Unloaded, so a control that is shown again still
			// notices finished downloads.
			timerChkfull.Start();
			if (loadType == IsHasComp.NoComp)
				gridInfo.RowDefinitions[1].Height = new GridLength(0);
			// Row 4 holds the create panel and stays hidden until the background load decides
			// whether a model exists.
			gridInfo.RowDefinitions[4].Height = new GridLength(0);//默认创建模型面板高度为0
			BindProductInfo();
		}
		void BindProductInfo()
		{
			wait.Visibility = Visibility.Visible;
			// DataContext must hold a PartsProductObj; anything else makes the next line throw
			// before the task starts.
			GetPro = this.DataContext as PartsProductObj;
			PartsProductObj product = GetPro;
			IsExistsSwModel = product.IsExistsSwModel;
			isExistsStepModel = product.IsExistsStepModel;
			// Network and database calls run here. Every control change is sent through a
			// dispatcher, because WPF controls throw when touched from another thread.
			Task.Factory.StartNew(() =>
			{
				try
				{
					//获取企业认证等级信息,生成模型时对未认证企业进行限制
					if (product.Domain != "")
					{
						ProdHasComp = PartsLibraryInterfaceData.GetCompanyInfo(product.Domain);
					}
					// Runs on the worker and sends its own UI changes through the dispatcher.
					SetEnabledCreateBtn();
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						if (loadType == IsHasComp.HasComp)
						{
							if (MdConvert.ToString(product.CompName, "") != "")
								gridInfo.RowDefinitions[1].Height = new GridLength(18);
							else
								gridInfo.RowDefinitions[1].Height = new GridLength(0);
						}
						else
							gridInfo.RowDefinitions[1].Height = new GridLength(0);
						// The create row is shown only when its grid is visible and at least one
						// model format exists.
						if (gridcreate.Visibility == Visibility.Collapsed)
							gridInfo.RowDefinitions[4].Height = new GridLength(0);
						else if (IsExistsSwModel || isExistsStepModel)
							gridInfo.RowDefinitions[4].Height = new GridLength(30);
					}));
					// Replaces the list entry with the full product record from the online or
					// local source before rebinding.
					if (PartsLibraryClass.IsOnLineData)
					{
						product = PartsLibraryInterfaceData.GetProductInfo(product.ID);
					}
					else
					{
						product = PartsLibraryLocalData.GetProductInfo(product.ID);
					}
					GetPro = product;
					this.Dispatcher.Invoke(new Action(() =>
					{
						this.DataContext = product;
					}));
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						//判断是否显示产品类型
						if (MdConvert.ToString(product.CIDName, "") != "")
						{
							txtType.Text = "【" + product.CIDName + "】";
							txtName.Margin = new Thickness(5, 0, 0, 0);
						}
					}));
					BindParam();//绑定产品信息
					BindImg(product);
					// Keeps the wait overlay up for one more second before the finally hides it.
					System.Threading.Thread.Sleep(1000);
				}
				catch (System.Exception exp)
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						MessageBoxEx.Show("数据加载错误！" + exp.Message, "加载数据", MessageBoxButton.OK, MessageBoxImage.Error);
					}));
				}
				finally
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						wait.Visibility = Visibility.Collapsed;
					}));
				}
			});
		}
		void BindParam()
		{
			// Called from the load task. The filter runs on that thread, and only the UI changes
			// are dispatched.
			FilterBuyParams filter = ProdLib.FilterBuyParams(new ConfigEntity() { ProdID = GetPro.ID }, PartsLibraryClass.IsOffLine);
			List<ItemValue> listResult = (List<ItemValue>)filter.LectotypeParams;
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (listResult != null)
				{
					// A selected filter result means the parameters already resolve to one SKU, so
					// its name is shown and creation is enabled.
					ItemValue result = filter.IsSelected ? new ItemValue() { Value = filter.SkuName } : null;
					if (result != null)
					{
						gridInfo.RowDefinitions[3].Height = new GridLength(15);

						txtCreateSize.Text = result.Value;
						IsCanCreateModel = true;
						listResult.Remove(result);
					}
					else
					{
						IsCanCreateModel = false;
						gridInfo.RowDefinitions[3].Height = new GridLength(0);
					}
				}
				else
				{
					IsCanCreateModel = false;
					gridInfo.RowDefinitions[3].Height = new GridLength(0);
				}
				if (listResult != null)
				{
					// Each parameter gets a ucChooseSize whose check event filters the whole
					// selection again.
					foreach (ItemValue item in listResult)
					{
						ucChooseSize uc = new ucChooseSize() { DataContext = item };
						uc.EventCheckd += new CheckDelegate(ChooseSize_EventCheckd);
						this.ListParam.Children.Add(uc);
					}
				}
			}));
		}
		public void BindImg(PartsProductObj product)
		{
			//load content
			if (PartsLibraryClass.IsOnLineData)//预览图
			{
				List<string> imglist = PartsLibraryInterfaceData.GetYBTList(GetPro.ID);
				List<System.Drawing.Image> listImg = new List<System.Drawing.Image>();
				if (imglist != null && imglist.Count > 0)
				{
					foreach (var item in imglist)
					{
						// Images are downloaded one after another on the calling thread before the
						// canvas is filled.
						listImg.Add(AppUtility.GetImageByUrl(item));
					}
					this.Dispatcher.Invoke(new Action(() =>
					{
						canvasYBT.InitializeYBT(listImg);
					}));
				}

				// The URL is the logo base, a fixed token, the product ID and ".png"; the logo
				// below uses another token and a 150x150 suffix.
				System.Drawing.Image imgCCT = AppUtility.GetImageByUrl(InterfaceUrl.ILogo + "cGtnL3dhaXhpbmc=_" + product.ID + ".png");
				this.Dispatcher.Invoke(new Action(() =>
				{
					canvasCCT.InitializeCCT(imgCCT);
					imgProLogo.Source = new BitmapImage(new Uri(InterfaceUrl.ILogo + "cGtnL2xvZ28=_" + product.ID + "_150x150.png", UriKind.RelativeOrAbsolute));
				}));
			}
		}
		void SetEnabledCreateBtn()
		{
			// With both formats present nothing changes, and with neither the create row is
			// hidden. With only SolidWorks, that type is forced and the STEP items are disabled.
			// With only STEP, a SolidWorks choice becomes StepModel and the SolidWorks item is
			// disabled.
			if (!isExistsStepModel || !IsExistsSwModel)
			{
				if (!isExistsStepModel && !IsExistsSwModel)
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						gridInfo.RowDefinitions[4].Height = new GridLength(0);
					}));
				}
				else
				{
					if (!isExistsStepModel)
					{
						if (createType != CreateModelType.SolidWorksModel)  //默认设置
						{
							this.Dispatcher.Invoke(new Action(() =>
							{
								// Code "1" with content change on sets createType to
								// SolidWorksModel and relabels the button.
								ShowCreateType("1", "", false, true);
							}));
						}
						this.Dispatcher.Invoke(new Action(() =>
						{
							menuitemStep.IsEnabled = false;
							menuitemSaveStep.IsEnabled = false;
						}));
					}
					else
					{
						if (createType == CreateModelType.SolidWorksModel)
						{
							createType = CreateModelType.StepModel;
							this.Dispatcher.Invoke(new Action(() =>
							{
								ShowCreateType("2", itemSW.Name, false, true);
							}));
						}
						this.Dispatcher.Invoke(new Action(() =>
						{
							menuitemSW.IsEnabled = false;
						}));
					}
				}
			}
		}


		/// <summary>
		/// 显示生成模型类型
		/// </summary>
		/// <param name="createtype"></param>
		void ShowCreateType(string createtype, string MenuName = "", bool isNeedChk = true, bool IsNeedChangeContent = true)
		{
			// Maps the menu code "1"–"6" to a creation type and button text; other strings change
			// nothing. isNeedChk moves the check marks, and IsNeedChangeContent updates the field
			// and the button.
			switch (createtype)
			{
				case "1":
					if (isNeedChk)
						SetNormalChildChk(false);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.SolidWorksModel;
						btnCreateModel.Content = "生成Solidworks特征模型";
					}
					break;
				case "2":
					if (isNeedChk)
						SetNormalChildChk(true, MenuName);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.StepModel;
						btnCreateModel.Content = "导入到SolidWorks";
					}
					break;
				case "3":
					if (isNeedChk)
						SetNormalChildChk(true, MenuName);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.Catia;
						btnCreateModel.Content = "导入到Catia";
					}
					break;
				case "4":
					if (isNeedChk)
						SetNormalChildChk(true, MenuName);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.UG;
						btnCreateModel.Content = "导入到UG";
					}
					break;
				case "5":
					if (isNeedChk)
						SetNormalChildChk(true, MenuName);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.ProE;
						btnCreateModel.Content = "导入到ProE";
					}
					break;
				case "6":
					if (isNeedChk)
						SetNormalChildChk(true, MenuName);
					if (IsNeedChangeContent)
					{
						createType = CreateModelType.ChangeFileOnly;
						btnCreateModel.Content = "另存为STEP文件";
					}
					break;
			}
		}
		private void SetNormalChildChk(bool isNormal, string name = "")
		{
			// true checks the STEP parent item and false checks the SolidWorks item; each clears
			// the other's mark.
			if (isNormal)
			{
				menuitemSW.Icon = null;
				menuitemStep.Icon = new Image() { Source = new BitmapImage(new Uri("/images/menu_check.png", UriKind.Relative)) };
			}
			else
			{
				menuitemStep.Icon = null;
				menuitemSW.Icon = new Image() { Source = new BitmapImage(new Uri("/images/menu_check.png", UriKind.Relative)) };
			}
			var items = menuitemStep.Items;
			// In the STEP submenu, only the item whose Name equals name is checked, and "" clears
			// every mark.
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem menu = items[i] as MenuItem;
				if (name != "")
				{
					if (menu.Name == name)
					{
						menu.Icon = new Image() { Source = new BitmapImage(new Uri("/images/menu_check.png", UriKind.Relative)) };
					}
					else
					{
						menu.Icon = null;
					}
				}
				else
				{
					menu.Icon = null;
				}
			}
		}

		void ChooseSize_EventCheckd(string ID, string Value)
		{
			wait.Visibility = Visibility.Visible;
			// The selections are read here on the UI thread, because the controls cannot be read
			// from the task.
			ConfigEntity ConfigEntityParam = GetChooseParam(ID);
			Task.Factory.StartNew(() =>
			{
				try
				{
					FilterBuyParams filter = ProdLib.FilterBuyParams(ConfigEntityParam, PartsLibraryClass.IsOffLine);
					List<ItemValue> ListResult = (List<ItemValue>)filter.LectotypeParams;
					this.Dispatcher.Invoke(new Action(() =>
					{
						if (ListResult != null)
						{
							if (filter.IsSelected)
							{
								gridInfo.RowDefinitions[3].Height = new GridLength(18);
								txtCreateSize.Text = filter.SkuName;
								IsCanCreateModel = true;
							}
							else
							{
								IsCanCreateModel = false;
								gridInfo.RowDefinitions[3].Height = new GridLength(0);
							}
						}
						else
						{
							IsCanCreateModel = false;
							gridInfo.RowDefinitions[3].Height = new GridLength(0);
						}
						// Updates the existing controls in place. Fixed items are collapsed, which
						// also keeps them out of GetChooseParam. Others are rebound and refreshed.
						// Items missing from the result are left unchanged.
						for (int i = 0; i < ListParam.Children.Count; i++)
						{
							ucChooseSize uc = ListParam.Children[i] as ucChooseSize;
							ItemValue oldvalue = uc.DataContext as ItemValue;
							ItemValue newitem = ListResult?.Find(x => x.ID == oldvalue.ID);
							if (newitem != null)
							{
								if (newitem.Type == Api.ItemType.Fixed)
								{
									uc.Visibility = Visibility.Collapsed;
								}
								else
								{
									uc.Visibility = Visibility.Visible;
									uc.DataContext = newitem;
									uc.RefreshData();
								}
							}
						}
					}));
				}
				catch (System.Exception exp)
				{
					// A failed filter disables creation and puts the error text where the spec
					// would be shown.
					IsCanCreateModel = false;
					this.Dispatcher.Invoke(new Action(() =>
					{
						txtCreateSize.Text = exp.Message;
					}));
				}
				finally
				{
					this.Dispatcher.Invoke(new Action(() =>
						{
							wait.Visibility = Visibility.Collapsed;
						}));
				}
			});
		}

		/// <summary>
		/// Collects the value of each visible parameter: the stored value for Fixed, the text box
		/// for Text and the combo selection for List. An empty ParamID leaves the field at its
		/// default, and a non-numeric one becomes 0.
		/// </summary>
		ConfigEntity GetChooseParam(string ParamID = "")
		{
			ConfigEntity getChooseP = new ConfigEntity();
			getChooseP.ProdID = GetPro.ID;
			if (!string.IsNullOrEmpty(ParamID))
			{
				getChooseP.ParamID = MdConvert.ToInt32(ParamID, 0);
			}
			getChooseP.SelConfigs = new List<ConfigEntityKey>();
			foreach (UIElement item in ListParam.Children)
			{
				if (item.Visibility == Visibility.Visible)
				{
					ConfigEntityKey param = new ConfigEntityKey();
					ucChooseSize uc = item as ucChooseSize;
					ItemValue pa = uc.DataContext as ItemValue;
					switch (pa.Type)
					{
						case Galrarix.Api.ItemType.Fixed:
							param.ID = pa.ID;
							param.Value = pa.Value.ToString();
							break;
						case Api.ItemType.Text:
							param.ID = pa.ID;
							param.Value = uc.txtEdit.Text;
							break;
						case Api.ItemType.List:
							param.ID = pa.ID;
							param.Value = MdConvert.ToString(uc.cbx.SelectedItem, "");
							break;
					}
					getChooseP.SelConfigs.Add(param);
				}
			}
			return getChooseP;
		}

		#endregion
		#region 事件
		public delegate void OpenProdsComp(PartsProductObj prodobj);
		public event OpenProdsComp OpenComp;
		private void ViewCompInfo(object sender, RoutedEventArgs e)
		{
			if (OpenComp != null)
				OpenComp(GetPro);
		}
		//打开右键菜单
		private void btnChoose_Click(object sender, RoutedEventArgs e)
		{
			ctxMenuModelType.PlacementTarget = this.btnCreateModel;
			ctxMenuModelType.Placement = PlacementMode.Bottom;
			ctxMenuModelType.IsOpen = true;
		}

		private void btnCreateModel_Click(object sender, RoutedEventArgs e)
		{
			bool isCanCreate = true;
			// isCanCreate decides whether the quota check runs. Company logins skip it when
			// temporarily certified or when JoinLevel is above 0, state-3 users skip it, and so do
			// products whose company JoinLevel is above 1.
			if (UserConfig.LoginCompanyID > 0)
			{
				if (!UserConfig.TempFullCompany)//企业临时认证
				{
					Company comp = Company.GetInfo(UserConfig.LoginCompanyID, DataLevel.Normal);
					if (comp.JoinLevel > 0)
						isCanCreate = false;
				}
				else
					isCanCreate = false;
			}
			else if (UserConfig.State == 3)//过期会员
			{
				isCanCreate = false;
			}
			if (isCanCreate && ProdHasComp != null && ProdHasComp.JoinLevel > 1)
				isCanCreate = false;

			if (isCanCreate)
			{
				// When the quota is used up, a modeless package tip owned by this window is shown
				// and creation stops.
				if (!JudgeAuthority())
				{
					if (UserConfig.UserType == 2)
					{
						Window win = new WinModelPackageTip(WinModelPackageTip.TipType.Company);
						win.Owner = Window.GetWindow(this);
						win.Show();
					}
					else
					{
						Window win = new WinModelPackageTip(WinModelPackageTip.TipType.Person);
						win.Owner = Window.GetWindow(this);
						win.Show();
					}
					return;
				}
			}
			// Cleared before the checks, so an old value cannot reach the open methods if this
			// click stops early.
			CurrDimensionVal = null;
			IsDownFull = false;
			if (!IsCanCreateModel)
			{
				MessageBoxEx.Show("请先选型!", "生成模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			// Started before the download, so the completion flag is polled even if Unloaded
			// stopped the timer.
			timerChkfull.Start();
			CurrDimensionVal = ProdLib.BuildFeatureModel(GetChooseParam(), PartsLibraryClass.IsOffLine);
			if (CurrDimensionVal != null)
			{
				DownLoadModel(CurrDimensionVal);
			}
			else
			{
				MessageBoxEx.Show("未找到匹配型号的数据！", "生成模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		void DownLoadModel(DimensionValue dval)
		{
			wait.Visibility = Visibility.Visible;
			Pbar.Visibility = Visibility.Visible;
			// The spec text is read on the UI thread before the task starts.
			string sizeText = txtCreateSize.Text;
			Task.Factory.StartNew(() =>
			{
				string filename = "";
				// Relative names land in the current directory: "mx.mdprt" for SolidWorks,
				// otherwise the spec plus ".mdstp", for example "M8x20.mdstp".
				if (createType == CreateModelType.SolidWorksModel)
				{
					filename = "mx.mdprt";
				}
				else
				{
					filename = sizeText + ".mdstp";
				}
				if (File.Exists(filename))
					File.Delete(filename);
				// Set from the worker; the timer tick reads it only after IsDownFull turns true.
				ModelZipPath = filename;

				try
				{
					WebAPI apiClient = WebAPI.GetClient(15000, false);
					//下载进度
					apiClient.DownloadProgressChanged += DownLoadedProgress;
					apiClient.DownloadFile(dval.ModelUrl, filename);
				}
				catch (System.Exception)//掉线后处理
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						wait.Visibility = Visibility.Collapsed;
						Pbar.Visibility = Visibility.Hidden;
						Pbar.Value = 0;
					}));
				}
			});
		}
		void DownLoadedProgress(object sender, DownloadEventArgs e)
		{
			// Completion is detected when received bytes equal the total. The flag is set here,
			// and the timer does the opening on the UI thread.
			if (e.bytesReceived == e.totalBytes)
			{
				IsDownFull = true;
				this.Dispatcher.Invoke(new Action(() =>
				{
					wait.Visibility = Visibility.Collapsed;
					Pbar.Visibility = Visibility.Hidden;
					Pbar.Value = 0;
				}));
			}
			else
			{
				Pbar.Dispatcher.Invoke(new Action(() =>
				{
					Pbar.Value = e.ReceiveProgress;
				}));
			}
		}
		private void ctxMenuModelType_Opened(object sender, RoutedEventArgs e)
		{
			// Brings the check marks in line with the saved type when the menu opens, without
			// changing createType or the button.
			int createModelType = (int)UserSysConfig.GetCreateModelType();
			switch (createModelType.ToString())
			{
				case "1":
					ShowCreateType("1", "", true, false);
					break;
				case "2":
					ShowCreateType("2", itemSW.Name, true, false);
					break;
				case "3":
					ShowCreateType("3", itemCatia.Name, true, false);
					break;
				case "4":
					ShowCreateType("4", itemUG.Name, true, false);
					break;
				case "5":
					ShowCreateType("5", itemProE.Name, true, false);
					break;
				case "6":
					ShowCreateType("6", menuitemSaveStep.Name, true, false);
					break;
			}
		}
		//设置创建类型
		private void SetCreateType(object sender, RoutedEventArgs e)
		{
			// Tag holds the "1"–"6" code. The choice is saved and creation starts right away, as
			// if the button had been pressed.
			if (!IsCanCreateModel)
			{
				MessageBoxEx.Show("请先选型!", "生成模型", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			MenuItem item = sender as MenuItem;
			ShowCreateType(item.Tag.ToString(), item.Name, true);
			UserSysConfig.SetCreateModelType(createType);
			btnCreateModel_Click(null, null);
		}
		//设置保存路径
		private void SetSaveDir(object sender, RoutedEventArgs e)
		{
			WinModelSavePath WinSavePath = new WinModelSavePath();
			// The dialog's result is not used here.
			WinSavePath.ShowDialog();
		}
		#endregion
	}
}
