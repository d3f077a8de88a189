// Does the host's part and no more: it hands a .docx file to the Word format module and prints what
// the module's pages give back. Every result comes from the module through the host stand-in.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Formats.Office;

namespace LoadDocx
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("LoadDocx: give the path of an existing .docx file");
                return 1;
            }

            FileStream stream;
            try
            {
                stream = File.OpenRead(args[0]);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("LoadDocx: cannot read " + args[0] + ": " + e.Message);
                return 1;
            }

            using (stream)
            {
                IImGearFormat format = ImGearOffice.CreateWordFormat();
                InputStream file = new InputStream(stream);
                Console.WriteLine("CanLoad: " + format.CanLoad(file));

                return LoadAndRasterize(format, file);
            }
        }

        // Kept apart from Main: it is the first code that touches the module's WPF types, so a
        // runtime without WPF stops here, after the checks above have run.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int LoadAndRasterize(IImGearFormat format, InputStream file)
        {
            ImGearWordDocument document = (ImGearWordDocument)format.LoadDocument(file, 0, -1, null, format.CreateOptions());
            if (document == null)
            {
                Console.Error.WriteLine("LoadDocx: the module loaded no document");
                return 1;
            }

            Console.WriteLine("pages: {0}, page size: {1} x {2}", document.Pages.Count, document.PageWidth, document.PageHeight);
            int number = 1;
            foreach (ImGearVectorPage page in document.Pages)
            {
                ImGearDIB raster = page.Rasterize().DIB;
                ImGearResolution resolution = raster.ImageResolution;
                Console.WriteLine("page {0}: {1} x {2} pixels, {3}/{4} x {5}/{6} {7}", number++, raster.Width, raster.Height,
                    resolution.XNumerator, resolution.XDenominator, resolution.YNumerator, resolution.YDenominator, resolution.Units);
            }

            foreach (ImGearPage page in document.Pages)
                page.Dispose();
            return 0;
        }
    }
}
