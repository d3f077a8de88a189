using System.IO;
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
    }
}
