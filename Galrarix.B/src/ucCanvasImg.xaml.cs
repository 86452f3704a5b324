/*
 * User control that fills its panel with images converted from System.Drawing images, skipping
 * null entries. The size-drawing call reuses the preview path with a one-image list.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galrarix.B
{
	/// <summary>
	/// 显示产品的图片，取不到的图片不显示
	/// </summary>
	public partial class ucCanvasImg : UserControl
	{
		public ucCanvasImg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 预览图
		/// </summary>
		public void InitializeYBT(List<System.Drawing.Image> images)
		{
			panel.Children.Clear();
			foreach (System.Drawing.Image image in images)
			{
				if (image != null)
					panel.Children.Add(new Image() { Source = ToSource(image), Stretch = Stretch.Uniform });
			}
		}

		/// <summary>
		/// 尺寸图
		/// </summary>
		public void InitializeCCT(System.Drawing.Image image)
		{
			InitializeYBT(new List<System.Drawing.Image>() { image });
		}

		static BitmapImage ToSource(System.Drawing.Image image)
		{
			MemoryStream stream = new MemoryStream();
			image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
			// Saving leaves the stream at its end; rewinding lets the bitmap read from the start.
			stream.Position = 0;
			BitmapImage source = new BitmapImage();
			source.BeginInit();
			// OnLoad decodes the whole image during EndInit instead of on first use.
			source.CacheOption = BitmapCacheOption.OnLoad;
			source.StreamSource = stream;
			source.EndInit();
			return source;
		}
	}
}
