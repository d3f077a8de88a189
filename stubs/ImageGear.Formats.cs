// Plain stand-in for the format-handler types of the host imaging toolkit, which can't be had here.
// Only the members this module calls or overrides, written from its callers; the host's real types replace it.
using System.IO;
using ImageGear.Core;

namespace ImageGear.Formats
{
    public enum ImGearFormats
    {
        DOCX
    }

    public enum ImGearCompressions
    {
    }

    public enum ImGearSavingModes
    {
    }

    public class ImGearSaveOptions
    {
    }

    public class OptionsBase
    {
    }

    public class PageRange
    {
    }

    // The file the host hands to a format handler.
    public class InputStream
    {
        readonly Stream m_Stream;

        public InputStream(Stream stream)
        {
            m_Stream = stream;
        }

        public Stream GetStream()
        {
            return m_Stream;
        }
    }

    public interface IImGearFormat
    {
        OptionsBase CreateOptions();
        bool CanLoad(InputStream file);
        int GetPageCount(InputStream file, OptionsBase options);
        ImGearRasterPage LoadRasterPage(InputStream file, int pageNumber, PageRange range, OptionsBase options);
        ImGearPage LoadPage(InputStream file, int pageNumber, PageRange range, OptionsBase options);
        void SavePage(ImGearPage page, InputStream file, int pageNumber, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions options, OptionsBase writerOptions);
        ImGearDocument LoadDocument(InputStream file, int startPageNumber, int pageCount, PageRange range, OptionsBase options);
        void SaveDocument(ImGearDocument document, InputStream file, int pageNumber, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions options, OptionsBase writerOptions);
        bool CanSave(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options);
    }

    public abstract class FormatHandlerBase : IImGearFormat
    {
        protected ImGearFormats m_ID;
        protected string m_Name;
        protected string m_FullName;
        protected string m_DefaultExtension;
        protected string m_MIMEType;

        public abstract OptionsBase CreateOptions();
        public abstract bool CanLoad(InputStream file);
        public abstract int GetPageCount(InputStream file, OptionsBase options);
        public abstract ImGearRasterPage LoadRasterPage(InputStream file, int pageNumber, PageRange range, OptionsBase options);
        public abstract ImGearPage LoadPage(InputStream file, int pageNumber, PageRange range, OptionsBase options);
        public abstract void SavePage(ImGearPage page, InputStream file, int pageNumber, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions options, OptionsBase writerOptions);
        public abstract ImGearDocument LoadDocument(InputStream file, int startPageNumber, int pageCount, PageRange range, OptionsBase options);
        public abstract void SaveDocument(ImGearDocument document, InputStream file, int pageNumber, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions options, OptionsBase writerOptions);
        public abstract bool CanSave(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options);
    }
}
