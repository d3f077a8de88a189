/*
 * Hosts WPF flow documents for Word content and splits them into page lists. GetUiThread lazily
 * starts one shared background STA thread that runs a dispatcher loop, and blocks until that
 * dispatcher answers a call. ImGearWordDocument wraps a FlowDocument. Its constructor and
 * Repaginate set the page size, move the work onto the document's own dispatcher thread when
 * called from elsewhere, and rebuild the page collection for the first/count window, releasing the
 * previous pages.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using ImageGear.Core;
using ImageGear.Core.Utilities;
using System.Windows.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using App.Shapes;
using App.Documents;

namespace ImageGear.Formats.Office
{
    public sealed class ImGearOffice
    {
        /// <summary>
        /// Marked volatile so the unlocked first null check sees the reference written inside the
        /// lock.
        /// </summary>
        static volatile Thread _thread;
        static object _lock = new object();
        ImGearOffice() {}

        static internal Thread GetUiThread()
        {	
            // Double-checked locking: the outer check skips the lock once the thread exists, and
            // the inner check stops two racing callers from each starting a thread.
            if (_thread == null)
	        {
                lock (_lock)
                {
                    if (_thread == null)
                    {
                        _thread = new Thread(ThreadProc);
                        _thread.SetApartmentState(ApartmentState.STA);
                        _thread.IsBackground = true;
                        _thread.Start();
                        // Dispatcher.FromThread returns null until the new thread has created its
                        // dispatcher inside Dispatcher.Run, so this polls every millisecond until
                        // it exists.
                        while (!_thread.IsAlive || Dispatcher.FromThread(_thread) == null) 
                        {
                            Thread.Sleep(1);
                        }
                        Dispatcher dispatcher = Dispatcher.FromThread(_thread);
					    bool keepWaiting = false;
					    int iCount = 0;
					    // Sends a trivial delegate through the dispatcher to confirm it is
					    // processing work, retrying with 1 ms pauses until it returns true or 100
					    // attempts have been made.
					    do 
					    {
						    bool? result = dispatcher.Invoke(DispatcherPriority.Normal, new Func<bool?>(() => true)) as bool?;
						    iCount++;
						    keepWaiting = result != true && iCount < 100;
						    if (keepWaiting)
							    System.Threading.Thread.Sleep(1);
					    } while (keepWaiting);
                    }
                }
	        }

	        // Every caller receives the same thread once it has been created.
	        return _thread;
        }

        private static void ThreadProc()
        {
	        // Runs the message loop for the thread's whole lifetime; IsBackground lets the process
	        // exit without shutting the loop down.
	        Dispatcher.Run();
        }

        // this can be used to create an IImGearFormat for Word documents
        public static IImGearFormat CreateWordFormat()
        {
            return new WordFormatHandler();
        }
    }

    public class ImGearWordDocument : ImGearDocument, ICloneable
    {
        FlowDocument _doc;
        int _first;
        int _count;
        double _pageWidth;
        double _pageHeight;

        internal ImGearWordDocument(FlowDocument doc, int first, int count)
        {
            _doc = doc;
            _first = first;
            _count = count;
            // Setting the column width to the page width gives one column per page.
            _doc.ColumnWidth = _doc.PageWidth;

            // Keep the render area background color WHITE to preserve Tiff output
            _doc.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)255));
            // Builds the initial page list at the document's own page size.
            Repaginate(_doc.PageWidth, _doc.PageHeight);
        }

        public double PageWidth
        {
            get
            {
                return _pageWidth;
            }
        }

        public double PageHeight
        {
            get
            {
                return _pageHeight;
            }
        }

        
        internal FlowDocument GetDocument()
        {
	        return _doc;
        }

        public override ImGearDocument Clone()
        {
            // Cloning is rejected with an Unsupported error; the null return is reached only if
            // ThrowError returns.
            ImGearException.ThrowError( ImGearErrorCodes.Unsupported, StringTable.GetMessage(1420355956));
            return null;
        }

        public void Repaginate(double pageWidth, double pageHeight)
        {
	        // Little hack to repaginate documents - you need to use WPF threads to calculate the number of pages.
	        if (!_doc.Dispatcher.CheckAccess())
	        {
		        DispatcherExtensions.InvokeSafe(_doc.Dispatcher, true, DispatcherPriority.Normal, new Action(() => { Repaginate(pageWidth, pageHeight); }));
		        return;
	        }

            // Interlocked.Exchange writes each double atomically, so PageWidth and PageHeight
            // readers on other threads never see a half-written value.
            Interlocked.Exchange(ref _pageHeight, pageHeight);
            Interlocked.Exchange(ref _pageWidth, pageWidth);

            _doc.PageWidth = pageWidth;
            _doc.PageHeight = pageHeight;
            _doc.ColumnWidth = pageWidth;

            DocumentPaginator paginator = ((IDocumentPaginatorSource)_doc).DocumentPaginator;
            if (paginator != null)
            {
                paginator.PageSize = new System.Windows.Size(pageWidth, pageHeight);

                // Pages are rebuilt only when the paginator reports its count as invalid;
                // otherwise m_Pages is left unchanged.
                if (!paginator.IsPageCountValid)
                {
                    paginator.ComputePageCount();

                    ImGearDocumentPageArray pages = new ImGearDocumentPageArray();
                    pages.m_Document = this;
                    // Now create the pages in the document.
                    int start = _first < 0 ? 0 : _first < paginator.PageCount ? _first : paginator.PageCount - 1;
                    // A negative _count takes every page from start to the end; otherwise end is
                    // capped at PageCount, e.g. start 2 and _count 10 with 5 pages gives end 5.
                    int end = _count < 0 ? paginator.PageCount : start + Math.Min(_count, paginator.PageCount - start);
                    for (int iPage = start; iPage < end; iPage++)
                    {
                        ImGearWordPage page = new ImGearWordPage(null, iPage);
                        pages.Add(page);
                    }

                    // The old pages are released before being replaced; null entries are skipped.
                    if (m_Pages != null)
                    {
                        foreach (ImGearPage page in m_Pages)
                        {
                            if (page != null)
                                page.Release();
                        }
                    }

                    // Callers receive a read-only view of the new pages.
                    m_Pages = ImGearDocumentPageArray.GetReadOnlyCollection(pages);
                }
            }
        }
    }
}
