/*
 * Registers DOCX reading with the ImageGear format-handler framework. The constructor sets the
 * format identity, and CanLoad leaves detection to DocxDocumentLoader.IsDocxStream. LoadDocument
 * is the only member that produces content; the per-page load methods return null or throw an
 * unsupported-feature error, saving throws, and CanSave returns false. LoadDocument builds the
 * ImGearWordDocument on a WPF UI thread: it runs the work directly when the current thread is the
 * application dispatcher's thread, and otherwise marshals it to the dispatcher of the thread
 * returned by ImGearOffice.GetUiThread.
 */
namespace App.Documents
{
    #pragma warning disable 1591 // Missing XML Documentation

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Packaging;
    using System.Text;


    using ImageGear.Core;
    using ImageGear.Formats;
    using ImageGear.Formats.Office;

    using App.PictureConversion;
    using App.Shapes;

    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    using A = DocumentFormat.OpenXml.Drawing;
    using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
    using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

    // Vml
    using V = DocumentFormat.OpenXml.Vml;
    using W10 = DocumentFormat.OpenXml.Vml.Office;

    // Word Processing
    using W = DocumentFormat.OpenXml.Wordprocessing;

    internal sealed class WordFormatHandler : FormatHandlerBase
    {
        public WordFormatHandler()
        {
            // Identity fields are filled at construction, so they are set before any query or load
            // call.
            ImGearOfficeWordBinaryFormatInit();
        }

        public override OptionsBase CreateOptions()
        {
            // The returned options type carries no settings of its own.
            return new WordLoadOptions();
        }

        public override bool CanLoad(InputStream file)
        {
            // A null input returns false without touching any stream.
            return file == null ? false : DocxDocumentLoader.IsDocxStream(file.GetStream());
        }

        public override int GetPageCount(InputStream file, OptionsBase options)
        {
            // Returns -1 without reading the file; no page count is computed here.
            return -1;
        }

        public override ImGearRasterPage LoadRasterPage(
            InputStream file,
            int pageNumber,
            PageRange range,
            OptionsBase options)
        {
            // Returns null for every input; raster pages are not produced by this handler.
            return null;
        }

        public override ImGearPage LoadPage(
            InputStream file,
            int pageNumber,
            PageRange range,
            OptionsBase options)
        {
            ImGearException.ThrowError(ImGearErrorCodes.errUNSUPPORTED_FEATURE, ResourceStrings.GetString(1420355931));
            return null;
        }

        public override void SavePage(
            ImGearPage page,
            InputStream file,
            int pageNumber,
            ImGearCompressions compression,
            ImGearSavingModes mode,
            ImGearSaveOptions options,
            OptionsBase writerOptions)
        {
            ImGearException.ThrowError(ImGearErrorCodes.errUNSUPPORTED_FEATURE, LookupStrings.GetString(1420355958));
        }

        public override ImGearDocument LoadDocument(InputStream file, int startPageNumber, int pageCount, PageRange range, OptionsBase options)
        {
            if (file == null)
            {
                // A null input gives a null document rather than an exception.
                return null;
            }

            Func<ImGearWordDocument> createDocumentHandler;

            // The lambda captures file, startPageNumber and pageCount, and disposes the loader
            // only after ImGearWordDocument has been built from the loaded result.
            createDocumentHandler = () =>
            {
                using (DocxDocumentLoader loader = new DocxDocumentLoader())
                {
                    return new ImGearWordDocument(loader.Load(file.GetStream(), false), startPageNumber, pageCount);
                }
            };

            // WPF objects belong to the thread that creates them. Marshaling happens when there is
            // no Application, when it has no dispatcher, or when the caller is on another thread.
            if (Application.Current == null || Application.Current.Dispatcher == null || Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                var dispatcher = Dispatcher.FromThread(ImGearOffice.GetUiThread());
                // The cast uses as, so a result that is not an ImGearWordDocument comes back as
                // null instead of throwing.
                return DispatcherExtensions.InvokeSafe(dispatcher, true, DispatcherPriority.Normal, createDocumentHandler) as ImGearWordDocument;
            }
            else
            {
                // Already on the application's dispatcher thread, so the document is built
                // synchronously in place.
                return createDocumentHandler();
            }
        }

        public override void SaveDocument(
            ImGearDocument page,
            InputStream file,
            int pageNumber,
            ImGearCompressions compression,
            ImGearSavingModes mode,
            ImGearSaveOptions options,
            OptionsBase writerOptions)
        {
            ImGearException.ThrowError(ImGearErrorCodes.errUNSUPPORTED_FEATURE, StringTable.GetMessage(1420355965));
        }

        public override bool CanSave(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
        {
            return false;
        }

        /// <summary>
        /// Identifies the format as DOCX, with the DOCX default extension and MIME type.
        /// </summary>
        private void ImGearOfficeWordBinaryFormatInit()
        {
            m_ID = ImGearFormats.DOCX;
            // Name and full name come from string lookups, while the extension and MIME type are
            // literals.
            m_Name = LookupStrings.GetString(1420355959);
            m_FullName = ResourceStrings.GetString(1420355928);
            m_DefaultExtension = "docx";
            m_MIMEType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        }

        /// <summary>
        /// An empty options type, so that CreateOptions returns an object specific to this handler.
        /// </summary>
        private class WordLoadOptions : OptionsBase
        {
            public WordLoadOptions()
            {
            }
        }
    }
}
