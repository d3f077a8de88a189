// Plain stand-in for the core types of the host imaging toolkit, which can't be had here.
// Only the members this module calls, written from its callers; the host's real types replace it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ImageGear.Core
{
    public enum ImGearErrorCodes
    {
        INVALID_OPERATION,
        INVALID_ARG,
        WORD_RESOLUTION,
        Unsupported,
        errUNSUPPORTED_FEATURE,
        CustomLicenseInternalException
    }

    public class ImGearException : Exception
    {
        public ImGearException(ImGearErrorCodes errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public ImGearErrorCodes ErrorCode { get; private set; }

        public static void ThrowError(ImGearErrorCodes errorCode, string message, params object[] args)
        {
            throw new ImGearException(errorCode, args.Length == 0 ? message : message + " " + string.Join(", ", args), null);
        }

        public static void ႰႷ(ImGearErrorCodes errorCode, string message, Exception innerException)
        {
            throw new ImGearException(errorCode, message, innerException);
        }
    }

    public abstract class ImGearDocument : ICloneable
    {
        protected internal ReadOnlyCollection<ImGearPage> m_Pages;

        public ReadOnlyCollection<ImGearPage> Pages
        {
            get { return m_Pages; }
        }

        public abstract ImGearDocument Clone();

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    public class ImGearDocumentPageArray
    {
        readonly List<ImGearPage> m_List = new List<ImGearPage>();
        internal ImGearDocument m_Document;

        public void Add(ImGearPage page)
        {
            m_List.Add(page);
            page.AttachDocument(m_Document);
        }

        internal static ReadOnlyCollection<ImGearPage> GetReadOnlyCollection(ImGearDocumentPageArray pages)
        {
            return pages.m_List.AsReadOnly();
        }
    }

    internal enum PageKind
    {
        WORD_PAGE
    }

    public class PrintOptions
    {
    }

    public class AnnotationSet
    {
    }

    public abstract class ImGearPage : IDisposable
    {
        ImGearDocument m_Document;
        ImGearDIB m_DIB;

        public ImGearDocument Document
        {
            get { return m_Document; }
        }

        public ImGearDIB DIB
        {
            get { return m_DIB; }
        }

        internal virtual void AttachDocument(ImGearDocument document)
        {
            m_Document = document;
        }

        internal virtual void Release()
        {
            m_Document = null;
            m_DIB = null;
        }

        public void Dispose()
        {
            Release();
        }

        protected void DIBToDIB(ImGearDIB dib)
        {
            m_DIB = dib;
        }
    }

    public abstract class ImGearVectorPage : ImGearPage
    {
        public abstract ImGearPage Clone();
        public abstract ImGearRasterPage Rasterize();
        internal abstract PageKind GetKind();
        internal abstract void SetPrintOptions(PrintOptions printOptions);
        internal abstract void SetAnnotations(AnnotationSet annotations);
        internal abstract void SetOffset(int x, int y);
        internal abstract void SetRegion(int left, int top, int right, int bottom);
        internal abstract void Render(ImageGear.Display.RenderItem renderItem);
    }

    public class ImGearRasterPage : ImGearPage
    {
        public ImGearRasterPage(int width, int height, ImGearColorSpace colorSpace, int[] bitsPerChannel, bool clear)
        {
            DIBToDIB(ImGearDIB.CreateDIBStatic(width, height, colorSpace, bitsPerChannel, clear));
        }
    }

    public class ImGearColorSpace
    {
        public ImGearColorSpace(ImGearColorSpaceIDs id)
        {
            ID = id;
        }

        public ImGearColorSpaceIDs ID { get; private set; }
    }

    public enum ImGearColorSpaceIDs
    {
        AUTO_DETECT
    }

    public enum ImGearResolutionUnits
    {
        PIXELS_PER_INCH
    }

    public class ImGearResolution
    {
        public ImGearResolution(int xNumerator, int xDenominator, int yNumerator, int yDenominator, ImGearResolutionUnits units)
        {
            XNumerator = xNumerator;
            XDenominator = xDenominator;
            YNumerator = yNumerator;
            YDenominator = yDenominator;
            Units = units;
        }

        public int XNumerator { get; set; }
        public int XDenominator { get; set; }
        public int YNumerator { get; set; }
        public int YDenominator { get; set; }
        public ImGearResolutionUnits Units { get; set; }
    }

    public class ImGearArrayRef
    {
        public ImGearArrayRef(object content, int offset)
        {
            Content = content;
            Offset = offset;
        }

        public object Content { get; private set; }
        public int Offset { get; private set; }
    }

    // A device-independent bitmap: rows padded to 4 bytes and stored bottom-up, so the image
    // starts with the last row and GetRaster(0) is the top row.
    public class ImGearDIB
    {
        readonly byte[] m_Bits;
        readonly int m_Stride;

        ImGearDIB(int width, int height, int bitsPerPixel)
        {
            Width = width;
            Height = height;
            m_Stride = (width * bitsPerPixel + 31 & ~31) >> 3;
            m_Bits = new byte[m_Stride * height];
            ImageResolution = new ImGearResolution(96, 1, 96, 1, ImGearResolutionUnits.PIXELS_PER_INCH);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public ImGearResolution ImageResolution { get; set; }

        public static ImGearDIB CreateDIBStatic(int width, int height, ImGearColorSpace colorSpace, int[] bitsPerChannel, bool clear)
        {
            int bitsPerPixel = 0;
            foreach (int bits in bitsPerChannel)
                bitsPerPixel += bits;
            return new ImGearDIB(width, height, bitsPerPixel);
        }

        public ImGearArrayRef GetImage()
        {
            return new ImGearArrayRef(m_Bits, 0);
        }

        public ImGearArrayRef GetRaster(int row)
        {
            return new ImGearArrayRef(m_Bits, (Height - 1 - row) * m_Stride);
        }
    }

    public class ImGearSize
    {
        public int cX;
        public int cY;
    }

    public struct ImGearDoublePoint
    {
        public ImGearDoublePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X;
        public double Y;
    }

    // Right and Bottom are inclusive: a rectangle at X with width cX has Right = X + cX - 1.
    public class ImGearRectangle
    {
        public ImGearRectangle(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Right = left + width - 1;
            Bottom = top + height - 1;
        }

        public ImGearRectangle(ImGearRectangle rect)
            : this(rect.Left, rect.Top, rect.Width, rect.Height)
        {
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width
        {
            get { return Math.Max(0, Right - Left + 1); }
        }

        public int Height
        {
            get { return Math.Max(0, Bottom - Top + 1); }
        }

        public void Intersect(ImGearRectangle rect)
        {
            Left = Math.Max(Left, rect.Left);
            Top = Math.Max(Top, rect.Top);
            Right = Math.Min(Right, rect.Right);
            Bottom = Math.Min(Bottom, rect.Bottom);
        }
    }

    public enum ImGearOrientationModes
    {
        TOP,
        LEFT,
        RIGHT,
        BOTTOM,
        TOP_REFLECTED,
        BOTTOM_REFLECTED,
        LEFT_TOP_SIDE,
        RIGHT_TOP_SIDE
    }
}

namespace ImageGear.Core.Utilities
{
}
