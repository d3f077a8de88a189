/*
 * Decides whether a seekable stream holds a Word processing package, in two steps. First it checks
 * the stream's first four bytes against a fixed signature. Then it opens the stream as a
 * System.IO.Packaging package, follows the first relationship of the office-document type to its
 * part, and compares that part's content type with two looked-up values. The stream is a shared
 * field and is rewound at construction, before the package is opened, and in a finally block after
 * every check, so callers get it back at position 0. Any exception during detection yields false.
 */
#define CODE_ANALYSIS

namespace App.Documents
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;

    using ImageGear.Core;

    using App.Shapes;
    using StringLookup;

    internal sealed class DocxDetector
    {
        // OpenXml
        private readonly string officeDocumentRelationshipType = StringTable.GetMessage(1420355967);

        private readonly string docxMainContentType = StringDecoder.DecodeString(1420355955);
        private readonly string docMainContentType = LookupStrings.GetString(1420355960);

        /// <summary>
        /// The first four bytes read from the stream are compared against these, one by one and in
        /// order.
        /// </summary>
        private byte[] zipHeader = new byte[] { 0x50, 0x4B, 0x03, 0x04 };

        private Stream m_inputDocStream;

        /// <summary>
        /// The stream is kept, not copied, and this class never disposes it. Seek requires a
        /// seekable stream; a non-seekable one makes the constructor throw, outside the catch in
        /// IsWordDocument.
        /// </summary>
        public DocxDetector(Stream strm)
        {
            m_inputDocStream = strm;

            // keep stream aligning for next easy manipulations
            m_inputDocStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Both checks must pass for true: the signature check runs first and is cheap, so the
        /// package is only opened for streams that start like a zip.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "It is by design, any thrown exception means incorrect Word Document Format.")]
        public bool IsWordDocument()
        {
            try
            {
                if (IsOpenXmlFormat())
                {
                    // DOCX
                    if (IsDocument())
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success, failure and exception alike, so the next reader of the shared
                // stream starts at the beginning.
                m_inputDocStream.Seek(0, SeekOrigin.Begin);
            }

            return false;
        }

        private bool IsOpenXmlFormat()
        {
            byte[] buffer = new byte[4];
            // Reads from the current position, which the constructor set to 0. An empty stream
            // leaves the buffer all zero, so the first comparison fails and false is returned.
            m_inputDocStream.Read(buffer, 0, 4);

            // check if fixed bytes of zip are present
            if (zipHeader[0] != buffer[0]) return false;
            if (zipHeader[1] != buffer[1]) return false;
            if (zipHeader[2] != buffer[2]) return false;
            if (zipHeader[3] != buffer[3]) return false;

            return true;
        }

        /// <summary>
        /// Returns true only if the package has an office-document relationship whose first target
        /// part has one of the two expected content types.
        /// </summary>
        private bool IsDocument()
        {
            // go to start of the package
            m_inputDocStream.Seek(0, SeekOrigin.Begin);

            bool res = false;

            try
            {
                using (Package package = Package.Open(m_inputDocStream, FileMode.Open, FileAccess.Read))
                {
                    // Walk through the Document to find.
                    PackageRelationshipCollection mainRelationshipsCollection = package.GetRelationshipsByType(officeDocumentRelationshipType);

                    // An empty collection means the package has no main document relationship, so
                    // the result stays false.
                    if (mainRelationshipsCollection != null && mainRelationshipsCollection.Count() > 0)
                    {
                        // Only the first matching relationship is examined; any others are
                        // ignored.
                        string targetUri = mainRelationshipsCollection.ElementAt(0).TargetUri.OriginalString;

                        if (!string.IsNullOrEmpty(targetUri))
                        {
                            // GetPart needs a URI rooted at the package root, so a relative target
                            // such as "word/main.xml" becomes "/word/main.xml".
                            if (!targetUri.StartsWith("/", StringComparison.Ordinal))
                            {
                                targetUri = "/" + targetUri;
                            }

                            // Get officeDoc uri
                            PackagePart officeDocUri = package.GetPart(new Uri(targetUri, UriKind.Relative));

                            // GetPart throws when the part does not exist; that exception is not
                            // an IOException, so it escapes here and becomes false in
                            // IsWordDocument's catch.
                            if (officeDocUri != null)
                            {
                                // The content type matches either expected value, compared
                                // ordinally and ignoring case.
                                res = (string.Compare(officeDocUri.ContentType, this.docxMainContentType,  StringComparison.OrdinalIgnoreCase) == 0 ||
                                       string.Compare(officeDocUri.ContentType, this.docMainContentType, StringComparison.OrdinalIgnoreCase) == 0);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // An IOException while opening or reading the package, such as from a damaged
                // archive, counts as not a document.
                res = false;
            }

            return res;
        }
    }
}
