/*
 * Slider handler that scales the image panel of every ucCanvasImg sharing this control's parent by
 * the new value, about each panel's centre; without a Panel parent it does nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galrarix.B
{
	/// <summary>
	/// 缩放同一面板中的图片
	/// </summary>
	public partial class ucSetScale : UserControl
	{
		public ucSetScale()
		{
			InitializeComponent();
		}

		void SetScale(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Panel parent = this.Parent as Panel;
			if (parent == null)
				return;
			foreach (ucCanvasImg canvas in parent.Children.OfType<ucCanvasImg>())
			{
				canvas.panel.RenderTransformOrigin = new Point(0.5, 0.5);
				canvas.panel.RenderTransform = new ScaleTransform(e.NewValue, e.NewValue);
			}
		}
	}
}
