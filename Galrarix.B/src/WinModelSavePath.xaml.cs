/*
 * Dialog that picks the folder generated models are saved to. It starts from the stored setting
 * and, when confirmed, writes the folder and the ask-again choice back to UserSysConfig.
 */
using Galrarix.GB.Config;
using System.IO;
using System.Windows;

namespace Galrarix.B
{
	/// <summary>
	/// 选择模型保存目录；确定时保存目录和是否再询问
	/// </summary>
	public partial class WinModelSavePath : Window
	{
		/// <summary>
		/// 选定的目录，以 \ 结尾
		/// </summary>
		public string SavePath { get; private set; }

		public WinModelSavePath()
		{
			InitializeComponent();
			txtPath.Text = UserSysConfig.GetSaveModelPath();
			// The box means do not ask again, so it shows the inverse of the stored flag.
			chkNoTip.IsChecked = !UserSysConfig.GetIsNeedTipModelSavePath();
		}

		void Browse(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = txtPath.Text })
			{
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					txtPath.Text = dialog.SelectedPath;
			}
		}

		void Ok(object sender, RoutedEventArgs e)
		{
			Directory.CreateDirectory(txtPath.Text);
			UserSysConfig.SetSaveModelPath(txtPath.Text);
			UserSysConfig.SetIsNeedTipModelSavePath(chkNoTip.IsChecked != true);
			// C:\Models becomes C:\Models\; a trailing backslash is not doubled.
			SavePath = txtPath.Text.EndsWith("\\") ? txtPath.Text : txtPath.Text + "\\";
			this.DialogResult = true;
		}
	}
}
