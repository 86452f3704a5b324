/*
 * Picks offline or online product data from the command line, loads one product into the product
 * control, and shows the product's company name in a message box whenever the control raises
 * OpenComp.
 */
using System;
using System.Windows;

namespace Galrarix.Example
{
	/// <summary>
	/// 示例：替主程序把示例数据中的产品交给产品控件。
	/// 用法：ProductExample.exe [offline|online] [产品ID]，默认离线、产品 1001
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			string[] args = Environment.GetCommandLineArgs();
			// Offline unless the first argument is exactly "online"; no arguments or "offline"
			// both give offline.
			PartsLibraryClass.IsOffLine = args.Length < 2 || args[1] != "online";
			int id = MdConvert.ToInt32(args.Length > 2 ? args[2] : null, 1001);
			productInfo.loadType = IsHasComp.HasComp;
			// The data source follows IsOffLine, so the flag must be set first.
			productInfo.DataContext = PartsLibraryClass.IsOffLine ? PartsLibraryLocalData.GetProductInfo(id) : PartsLibraryInterfaceData.GetProductInfo(id);
			productInfo.OpenComp += product => MessageBoxEx.Show(product.CompName, "企业", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}
}
