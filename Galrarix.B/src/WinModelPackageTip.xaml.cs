/*
 * Window telling the user that today's model quota is used up, addressing either a company or a
 * person.
 */
using System.Windows;

namespace Galrarix.B
{
	/// <summary>
	/// 今日可生成的模型数量已用完
	/// </summary>
	public partial class WinModelPackageTip : Window
	{
		public enum TipType
		{
			Company,
			Person
		}

		public WinModelPackageTip(TipType type)
		{
			InitializeComponent();
			txtTip.Text = (type == TipType.Company ? "贵企业" : "您") + "今日可生成的模型数量已用完，请明天再来。";
		}
	}
}
