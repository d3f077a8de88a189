/*
 * Holds one fixed set of page layout values and hands each back through its own getter. The
 * constructor sets left-aligned, left-to-right text, an 816 by 1056 page size, a margin of 36
 * times the factor from ColorHelper.GetPointFactor, and top vertical alignment. No member changes
 * these values afterward, so instances differ only in whatever GetPointFactor returned when each
 * was built.
 */
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using D = DocumentFormat.OpenXml.Drawing;
using Wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using WP=DocumentFormat.OpenXml.Office2010.Word.DrawingGroup;
using V=DocumentFormat.OpenXml.Vml;
using App.Documents;

namespace App.PictureConversion
{
    sealed class PageSettings
    {
        private System.Windows.TextAlignment textAlignment;
        private System.Windows.FlowDirection flowDirection;
        private System.Windows.Size pageSize;
        private double pageMargin;
        /// <summary>
        /// Kept as the Open XML SDK EnumValue wrapper rather than the bare enum, so callers can
        /// pass it straight to Open XML properties that take this type.
        /// </summary>
        private DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.TableVerticalAlignmentValues> verticalAlignment;
        public PageSettings()
        {
            textAlignment = System.Windows.TextAlignment.Left;
            flowDirection = System.Windows.FlowDirection.LeftToRight;
            pageSize = new System.Windows.Size(816,1056);
            // GetPointFactor is called once, here, so later changes to its result do not reach an
            // existing instance.
            pageMargin = 36*ColorHelper.GetPointFactor();
            verticalAlignment = DocumentFormat.OpenXml.Wordprocessing.TableVerticalAlignmentValues.Top;
        }

        public System.Windows.TextAlignment GetTextAlignment()
        {
            return textAlignment;
        }

        public System.Windows.FlowDirection GetFlowDirection()
        {
            return flowDirection;
        }

        public System.Windows.Size GetPageSize()
        {
            return pageSize;
        }

        public double GetPageMargin()
        {
            return pageMargin;
        }

        /// <summary>
        /// Each call returns the same EnumValue object held by this instance, not a new one.
        /// </summary>
        public DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.TableVerticalAlignmentValues> GetVerticalAlignment()
        {
            return verticalAlignment;
        }
    }
}
