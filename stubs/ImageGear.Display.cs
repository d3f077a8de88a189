// Plain stand-in for the display types of the host imaging toolkit, which can't be had here.
// Only the members this module calls, written from its callers; the host's real types replace it.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageGear.Core;

namespace ImageGear.Display
{
    // A graphics device of the host; this module only reads its resolution and pastes bitmaps on it.
    public abstract class ImGearGraphics
    {
        public double ppmX;
        public double ppmY;

        public abstract void DrawImage(System.Drawing.Bitmap image, int x, int y);
    }

    public abstract class WpfVisualElement : ImGearGraphics
    {
    }

    public interface IPageTarget
    {
    }

    public interface IPageBounds
    {
        void SetBitsPerPixel(int bitsPerPixel);
        ImGearRectangle GetLD();
        ImGearRectangle GetVA();
        void SetImage(byte[] image);
        void SetImagePosition(int position);
    }

    public abstract class ImGearDisplayScaleSettings
    {
    }

    public class ImGearNativeDisplayScaleSettings : ImGearDisplayScaleSettings
    {
    }

    public class ImGearWpfDisplayScaleSettings : ImGearDisplayScaleSettings
    {
    }

    // What a page is rendered into: the layout rectangle (LD), the visible area (VA) and either a
    // graphics device or an image buffer.
    public class RenderItem
    {
        protected ImGearGraphics m_Graphics;
        protected byte[] m_Image;
        protected int m_ImagePosition;
        protected int m_BitsPerPixel;
        protected ImGearRectangle m_LD;
        protected ImGearRectangle m_VA;
        protected ImGearOrientationModes m_Orientation;

        public ImGearGraphics GetGraphics() { return m_Graphics; }
        public byte[] GetImage() { return m_Image; }
        public int GetBitsPerPixel() { return m_BitsPerPixel; }
        public int GetImagePosition() { return m_ImagePosition; }
        public ImGearRectangle GetLD() { return m_LD; }
        public ImGearRectangle GetVA() { return m_VA; }
        public ImGearOrientationModes GetOrientation() { return m_Orientation; }
    }

    public class WpfRenderItem : RenderItem, IPageBounds
    {
        ImGearDisplayScaleSettings m_ScaleSettings;
        UIElement m_Element;

        public WpfRenderItem(IPageTarget target, ImGearRectangle area, ImGearOrientationModes orientation)
        {
            m_VA = area;
            m_LD = new ImGearRectangle(area);
            m_Orientation = orientation;
        }

        public void SetScaleSettings(ImGearDisplayScaleSettings settings) { m_ScaleSettings = settings; }
        public ImGearDisplayScaleSettings GetScaleSettings() { return m_ScaleSettings; }
        public void SetElement(UIElement element) { m_Element = element; }
        public UIElement GetElement() { return m_Element; }
        public void SetBitsPerPixel(int bitsPerPixel) { m_BitsPerPixel = bitsPerPixel; }
        public void SetImage(byte[] image) { m_Image = image; }
        public void SetImagePosition(int position) { m_ImagePosition = position; }
    }

    // Renders a page at the size of its DIB into a new raster page.
    public class ImGearPresentationPageDisplay
    {
        readonly ImGearVectorPage m_Page;

        public ImGearPresentationPageDisplay(ImGearVectorPage page)
        {
            m_Page = page;
        }

        public ImGearRasterPage Export()
        {
            ImGearDIB dib = m_Page.DIB;
            ImGearRasterPage raster = new ImGearRasterPage(dib.Width, dib.Height, new ImGearColorSpace(ImGearColorSpaceIDs.AUTO_DETECT), new int[] { 8, 8, 8 }, true);
            WpfRenderItem item = new WpfRenderItem(null, new ImGearRectangle(0, 0, dib.Width, dib.Height), ImGearOrientationModes.TOP);
            item.SetScaleSettings(new ImGearNativeDisplayScaleSettings());
            item.SetBitsPerPixel(24);
            item.SetImage((byte[])raster.DIB.GetImage().Content);
            item.SetImagePosition(raster.DIB.GetImage().Offset);
            m_Page.Render(item);
            ImGearResolution resolution = dib.ImageResolution;
            raster.DIB.ImageResolution = new ImGearResolution(resolution.XNumerator, resolution.XDenominator, resolution.YNumerator, resolution.YDenominator, resolution.Units);
            return raster;
        }
    }

    // Draws WPF visuals into a 96-dpi Pbgra32 bitmap.
    public class WpfPageBitmap
    {
        readonly RenderTargetBitmap m_Bitmap;

        public WpfPageBitmap(int width, int height)
        {
            m_Bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        }

        public void Draw(Visual visual, Visual overlay)
        {
            m_Bitmap.Render(visual);
            if (overlay != null)
                m_Bitmap.Render(overlay);
        }

        public RenderTargetBitmap GetBitmap()
        {
            return m_Bitmap;
        }
    }
}
