/*
 * Tests the Word format handler from ImGearOffice.CreateWordFormat from outside: LoadPage,
 * SavePage and SaveDocument must throw errUNSUPPORTED_FEATURE, and CanLoad must reject anything
 * but a Word package and leave the stream at position 0.
 */
using System.IO;
using System.IO.Compression;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Formats.Office;
using Xunit;

namespace WordFormat.Tests
{
    public class FormatHandlerTests
    {
        [Fact]
        public void RefusesPageLoadingAndSaving()
        {
            IImGearFormat format = ImGearOffice.CreateWordFormat();
            // Five arbitrary bytes are not a package, so GetPageCount is expected to give -1
            // rather than throw.
            InputStream file = new InputStream(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }));

            Assert.False(format.CanLoad(file));
            Assert.Equal(-1, format.GetPageCount(file, format.CreateOptions()));
            Assert.False(format.CanSave(null, default(ImGearCompressions), null));
            Assert.Equal(ImGearErrorCodes.errUNSUPPORTED_FEATURE,
                Assert.Throws<ImGearException>(() => format.LoadPage(file, 0, null, null)).ErrorCode);
            Assert.Equal(ImGearErrorCodes.errUNSUPPORTED_FEATURE,
                Assert.Throws<ImGearException>(() => format.SavePage(null, file, 0, default(ImGearCompressions), default(ImGearSavingModes), null, null)).ErrorCode);
            Assert.Equal(ImGearErrorCodes.errUNSUPPORTED_FEATURE,
                Assert.Throws<ImGearException>(() => format.SaveDocument(null, file, 0, default(ImGearCompressions), default(ImGearSavingModes), null, null)).ErrorCode);
        }
    
        [Fact]
        public void DetectsOnlyWordPackagesAndRewinds()
        {
            IImGearFormat format = ImGearOffice.CreateWordFormat();
            MemoryStream zip = new MemoryStream();
            // leaveOpen is true so that disposing the archive, which writes its directory, leaves
            // zip readable in the loop below.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("readme.txt").Open()))
                writer.Write("not a Word package");

            foreach (MemoryStream stream in new[] { new MemoryStream(), new MemoryStream(new byte[] { 0x50, 0x4B, 0x05, 0x06, 0, 0 }), zip })
            {
                // Starting away from position 0 lets the Position check prove CanLoad rewinds; on
                // the empty stream this sits past the end, which MemoryStream allows.
                stream.Position = 3;
                Assert.False(format.CanLoad(new InputStream(stream)));
                Assert.Equal(0, stream.Position);
            }
        }
    }
}
