/*
 * Converts a Word hyperlink element into a WPF Hyperlink by turning its runs and simple fields
 * into the hyperlink's inlines, then resolving its relationship id to a target URI. Nested
 * hyperlinks are converted recursively into the outer block rather than into the enclosing
 * hyperlink. The hyperlink is added only when it ends up with at least one inline.
 */
namespace DocumentBorders
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using App.PictureConversion;
    using App.Shapes;

    using W = DocumentFormat.OpenXml.Wordprocessing;
    using V = DocumentFormat.OpenXml.Vml;


    #region Class HyperlinkConverter

    internal static class HyperlinkConverter
    {
        public static void ConvertHyperlink(W.Hyperlink oxmlElement, InlineCollection block, ResolvedStyle style, DocxDocumentLoader document)
        {
            Hyperlink hyperlink = new Hyperlink();
            // Child elements other than runs, simple fields and hyperlinks are skipped.
            foreach (var childOxmlElement in oxmlElement.Elements())
            {
                var run = childOxmlElement as W.Run;
                if (run != null)
                {
                    RunConverter.ConvertRun(run, hyperlink.Inlines, style, document, false);
                    continue;
                }

                var simpleField = childOxmlElement as W.SimpleField;
                if (simpleField != null)
                {
                    SimpleFieldConverter.ConvertSimpleField(simpleField, hyperlink.Inlines, style, document);
                    continue;
                }

                var vmlHyperlink = childOxmlElement as W.Hyperlink;
                if (vmlHyperlink != null)
                {
                    // The nested link goes into the outer block during this loop, so it lands
                    // before the enclosing hyperlink, which is added only after the loop finishes.
                    ConvertHyperlink(vmlHyperlink, block, style, document);
                    continue;
                }
            }

            // A hyperlink with no converted content, for example one holding only nested links or
            // unsupported children, is dropped entirely.
            if (hyperlink.Inlines.Count > 0)
            {
                #region HyperLink Target
                // The id is looked up in three places in turn, each tried only while NavigateUri
                // is still null: reference relationships, external relationships, then a scan of
                // hyperlink relationships. A KeyNotFoundException from either of the first two is
                // swallowed so the next lookup still runs.
                if (oxmlElement.Id != null)
                {
                    try
                    {
                        var r = document.GetWordDocument().MainDocumentPart.GetReferenceRelationship(oxmlElement.Id);
                        if (r != null)
                            hyperlink.NavigateUri = r.Uri;

                    }
                    catch (KeyNotFoundException) { }

                    if (hyperlink.NavigateUri == null)
                    {
                        try
                        {
                            var r = document.GetWordDocument().MainDocumentPart.GetExternalRelationship(oxmlElement.Id);
                            if (r != null)
                                hyperlink.NavigateUri = r.Uri;

                        }
                        catch (KeyNotFoundException) { }
                    }

                    if (hyperlink.NavigateUri == null)
                    {
                        // Linear scan by id; the first match wins.
                        foreach (var r in document.GetWordDocument().MainDocumentPart.HyperlinkRelationships)
                        {
                            if (r.Id == oxmlElement.Id)
                            {
                                hyperlink.NavigateUri = r.Uri;
                                break;
                            }
                        }
                    }
                }
                #endregion

                block.Add(hyperlink);
            }
        }
    }
    #endregion
}
