/*
 * User control that edits one selection parameter bound through DataContext. It shows a drop-down,
 * a text box or fixed text by the parameter's type. It raises EventCheckd with the parameter ID
 * and the new value when the user picks an item or leaves the text box.
 */
using Galrarix.Api;
using System.Windows;
using System.Windows.Controls;

namespace Galrarix.B
{
	public delegate void CheckDelegate(string ID, string Value);

	/// <summary>
	/// 一个选型参数：List 显示下拉框，Text 显示输入框，Fixed 只显示其值
	/// </summary>
	public partial class ucChooseSize : UserControl
	{
		public event CheckDelegate EventCheckd;
		/// <summary>
		/// Set while RefreshData assigns the combo box, so the selection change this causes is not
		/// reported as a user choice.
		/// </summary>
		bool refreshing;

		public ucChooseSize()
		{
			InitializeComponent();
			this.Loaded += delegate { RefreshData(); };
		}

		/// <summary>
		/// 重新显示 DataContext 的参数，不触发 EventCheckd
		/// </summary>
		public void RefreshData()
		{
			ItemValue item = this.DataContext as ItemValue;
			refreshing = true;
			cbx.Visibility = item.Type == ItemType.List ? Visibility.Visible : Visibility.Collapsed;
			txtEdit.Visibility = item.Type == ItemType.Text ? Visibility.Visible : Visibility.Collapsed;
			txtFixed.Visibility = item.Type == ItemType.Fixed ? Visibility.Visible : Visibility.Collapsed;
			cbx.ItemsSource = item.Values;
			cbx.SelectedItem = item.Value;
			txtEdit.Text = item.Value;
			refreshing = false;
		}

		void cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!refreshing && cbx.SelectedItem != null)
				Checked(cbx.SelectedItem.ToString());
		}

		void txtEdit_LostFocus(object sender, RoutedEventArgs e)
		{
			Checked(txtEdit.Text);
		}

		void Checked(string value)
		{
			if (EventCheckd != null)
				EventCheckd((this.DataContext as ItemValue).ID, value);
		}
	}
}
