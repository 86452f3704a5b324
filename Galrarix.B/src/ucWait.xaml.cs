/*
 * Wait overlay control with no code beyond loading its markup.
 */
using System.Windows.Controls;

namespace Galrarix.B
{
	/// <summary>
	/// 加载时覆盖在控件上的等待层
	/// </summary>
	public partial class ucWait : UserControl
	{
		public ucWait()
		{
			InitializeComponent();
		}
	}
}
