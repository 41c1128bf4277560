// Stand-in for the host platform's image panel: a title over the first frame of each image added,
// scaled to its brightest pixel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using NovelImageInterface;
using NovelImageObjectNS;

namespace NovelQCGeneralControl
{
    public class NovelQCImagePanel : GroupBox, INovelGeneralImageViewController
    {
        private readonly StackPanel m_imagesPanel = new StackPanel();

        public NovelQCImagePanel()
        {
            Content = m_imagesPanel;
        }

        public String ImageViewTitle
        {
            get { return Header as String; }
            set { Header = value; }
        }

        public INovelGeneralImageViewController ImageViewController { get { return this; } }

        public void ClearImageContainers()
        {
            m_imagesPanel.Children.Clear();
        }

        public void AddImageContainer(NovelInstance instance)
        {
            List<NovelFrame> frames = instance.GetFrame_NM(-1, -1, -1, -1, -1, -1, -1, -1, -1);
            ushort[] pixels = frames.Count > 0 ? frames[0].GetPixelData<ushort>() : null;
            if (pixels == null)
            {
                return;
            }

            int nMax = Math.Max(1, (int)pixels.Max());
            byte[] gray = pixels.Select(p => (byte)(p * 255 / nMax)).ToArray();

            m_imagesPanel.Children.Add(new Image
            {
                Source = BitmapSource.Create(instance.Width, instance.Height, 96, 96, PixelFormats.Gray8, null, gray, instance.Width),
                Stretch = Stretch.Uniform
            });
        }
    }
}
