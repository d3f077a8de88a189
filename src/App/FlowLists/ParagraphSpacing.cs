/*
 * Turns OpenXML paragraph spacing (SpacingBetweenLines) into WPF Block setters for Margin,
 * LineHeight and LineStackingStrategy on a ResolvedStyle, and keeps the raw spacing element on the
 * style's Spacing property. ApplyParagraphSpacing handles values given in twentieths of a point.
 * ApplySpacingMargins later reads the stored Spacing to handle auto spacing, line-based spacing
 * and the Auto line rule, all of which need a font size. Because of this, Spacing must already be
 * set by ApplyParagraphSpacing or TryMergeSpacing, or ApplySpacingMargins does nothing.
 * TryMergeSpacing combines two styles' spacing field by field, and the Has* methods only read
 * Spacing. Defining CODE_ANALYSIS keeps the SuppressMessage attributes, which are conditional on
 * that symbol.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using App.Documents;
using App.Shapes;

namespace App.FlowLists
{
    /// <summary>
    /// Holds no state of its own; every result is written to, or read from, the ResolvedStyle
    /// arguments.
    /// </summary>
    internal static class ParagraphSpacing
    {
        #region SetThisStyle methods

        /// <summary>
        /// Sets Top and Bottom margins from Before and After, each converted from twentieths of a
        /// point and scaled by ColorHelper.GetPointFactor(). Line height is set only for the Exact
        /// and AtLeast rules. A Margin setter is always added, and the element is then stored on
        /// oxmlStyle.Spacing.
        /// </summary>
        public static void ApplyParagraphSpacing(DocumentFormat.OpenXml.Wordprocessing.SpacingBetweenLines spacingBetweenLinesSingle, ResolvedStyle oxmlStyle)
        {
            var thickness = new Thickness(0);

            // When after auto spacing is on, the explicit After value is ignored and
            // ApplySpacingMargins sets the bottom margin instead. For example, After="240" gives
            // 240 / 20 = 12 points before the point factor is applied.
            if (!(spacingBetweenLinesSingle.AfterAutoSpacing != null && spacingBetweenLinesSingle.AfterAutoSpacing.Value))
            {
                if (spacingBetweenLinesSingle.After != null && spacingBetweenLinesSingle.After.HasValue)
                {
                    thickness.Bottom = ColorHelper.ParseDouble(spacingBetweenLinesSingle.After.Value) / 20.0 * ColorHelper.GetPointFactor();
                }
            }

            if (!(spacingBetweenLinesSingle.BeforeAutoSpacing != null && spacingBetweenLinesSingle.BeforeAutoSpacing.Value))
            {
                if (spacingBetweenLinesSingle.Before != null && spacingBetweenLinesSingle.Before.HasValue)
                {
                    thickness.Top = ColorHelper.ParseDouble(spacingBetweenLinesSingle.Before.Value) / 20.0 * ColorHelper.GetPointFactor();
                }
            }

            if (spacingBetweenLinesSingle.Line != null && spacingBetweenLinesSingle.Line.HasValue)
            {
                // A missing LineRule counts as Auto, the OpenXML default.
                var lineRuleValue = DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
                if (spacingBetweenLinesSingle.LineRule != null && spacingBetweenLinesSingle.LineRule.HasValue)
                {
                    lineRuleValue = spacingBetweenLinesSingle.LineRule.Value;
                }

                // Auto line values are fractions of a line, not twentieths of a point, so
                // ApplySpacingMargins handles them with the font size. Exact maps to
                // BlockLineHeight; any other non-Auto rule maps to MaxHeight.
                if (lineRuleValue != DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto)
                {
                    oxmlStyle.Setters.Add(ElementSetter.Create(Block.LineStackingStrategyProperty, lineRuleValue == DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Exact ? LineStackingStrategy.BlockLineHeight : LineStackingStrategy.MaxHeight));
                    oxmlStyle.Setters.Add(ElementSetter.Create(Block.LineHeightProperty, ColorHelper.ParseDouble(spacingBetweenLinesSingle.Line.Value) / 20.0 * ColorHelper.GetPointFactor()));
                }
            }

            // Added even when neither side was set, giving a zero margin in that case.
            oxmlStyle.Setters.Add(ElementSetter.Create(Block.MarginProperty, thickness));

            // ApplySpacingMargins, HasSpacingOverrides, HasAfterSpacing and TryMergeSpacing all
            // read this stored element.
            oxmlStyle.Spacing = spacingBetweenLinesSingle;
        }

        /// <summary>
        /// Second pass over the stored Spacing, covering the parts that depend on defaultFontSize:
        /// auto spacing, BeforeLines/AfterLines, and Line under the Auto rule. When
        /// emptyParagraphHeight is non-zero, the top margin is also reduced by it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static void ApplySpacingMargins(double defaultFontSize, double emptyParagraphHeight, ResolvedStyle oxmlStyle, ResolvedStyle style)
        {
            // No stored spacing means no setters are touched.
            if (oxmlStyle.Spacing == null)
            {
                return;
            }

            // lineSetted counts the margin sides computed here. isLineSetted marks that an
            // auto-spacing side was used, which is the only case where the earlier Margin setter
            // is removed first.
            int lineSetted = 0;
            bool isLineSetted = false;
            Thickness thickness = new Thickness(0);

            // Auto spacing after applies only to styles that are not linked and have no numbering.
            // The bottom margin is the larger of the Line height and defaultFontSize. For example,
            // Line=360 gives 18 points at a factor of 1; with a 12-point default font, Bottom is
            // 18.
            if (oxmlStyle.Spacing.AfterAutoSpacing != null && oxmlStyle.Spacing.AfterAutoSpacing.Value)
            {
                if (!oxmlStyle.IsLinked && oxmlStyle.Numbering == null)
                {
                    lineSetted++;
                    isLineSetted = true;
                    if (oxmlStyle.Spacing.Line != null && oxmlStyle.Spacing.Line.HasValue)
                    {
                        double setHeight = ColorHelper.ParseDouble(oxmlStyle.Spacing.Line.Value) / 20.0 * ColorHelper.GetPointFactor();
                        thickness.Bottom = Math.Max(setHeight, defaultFontSize);
                    }
                    else
                    {
                        thickness.Bottom = defaultFontSize;
                    }
                }
            }
            else if (oxmlStyle.Spacing.AfterLines != null && oxmlStyle.Spacing.AfterLines.HasValue)
            {
                lineSetted++;
                thickness.Bottom = Convert.ToDouble(oxmlStyle.Spacing.AfterLines.Value) / 100 * defaultFontSize;
            }

            // Auto spacing before also needs a non-null style whose own spacing does not have
            // after auto spacing on. When style is null, this branch never applies.
            if (oxmlStyle.Spacing.BeforeAutoSpacing != null && oxmlStyle.Spacing.BeforeAutoSpacing.Value)
            {
                if (!oxmlStyle.IsLinked
                    && oxmlStyle.Numbering == null
                    && style != null
                    && (style.Spacing == null || !(style.Spacing.AfterAutoSpacing != null && style.Spacing.AfterAutoSpacing.Value)))
                {
                    lineSetted++;
                    isLineSetted = true;
                    if (oxmlStyle.Spacing.Line != null && oxmlStyle.Spacing.Line.HasValue)
                    {
                        double setHeight = ColorHelper.ParseDouble(oxmlStyle.Spacing.Line.Value) / 20.0 * ColorHelper.GetPointFactor();
                        thickness.Top = Math.Max(setHeight, defaultFontSize);
                    }
                    else
                    {
                        thickness.Top = defaultFontSize;
                    }
                }
            }
            else if (oxmlStyle.Spacing.BeforeLines != null && oxmlStyle.Spacing.BeforeLines.HasValue)
            {
                lineSetted++;
                thickness.Top = Convert.ToDouble(oxmlStyle.Spacing.BeforeLines.Value) / 100 * defaultFontSize;
                // With an empty-paragraph height, the gap becomes the absolute difference. For
                // example, BeforeLines=100 with a 12-point font gives 12; with
                // emptyParagraphHeight 15, Top becomes |12 - 15| = 3.
                if (emptyParagraphHeight != 0)
                {
                    thickness.Top = Math.Abs(thickness.Top - emptyParagraphHeight);
                }
            }
            else if (emptyParagraphHeight != 0)
            {
                if (oxmlStyle.Spacing.Before != null && oxmlStyle.Spacing.Before.HasValue)
                {
                    lineSetted++;
                    thickness.Top = Math.Abs(ColorHelper.ParseDouble(oxmlStyle.Spacing.Before.Value) / 20.0 * ColorHelper.GetPointFactor() - emptyParagraphHeight);
                }
            }

            // Sides not computed in this call stay 0 in the new Thickness. Unless auto spacing was
            // used, the earlier Margin setter stays and this one is appended after it.
            if (lineSetted != 0)
            {
                if (isLineSetted)
                {
                    oxmlStyle.RemoveSetter(oxmlStyle.FindSetter(Block.MarginProperty), false);
                }

                oxmlStyle.Setters.Add(ElementSetter.Create(Block.MarginProperty, thickness));
            }

            // Under the Auto rule, Line is in 240ths of a line. For example, 360 with a 12-point
            // font gives 360 / 240 * 12 = 18, applied with MaxHeight stacking.
            if (oxmlStyle.Spacing.Line != null && oxmlStyle.Spacing.Line.HasValue)
            {
                var lineRule = DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
                if (oxmlStyle.Spacing.LineRule != null && oxmlStyle.Spacing.LineRule.HasValue)
                {
                    lineRule = oxmlStyle.Spacing.LineRule.Value;
                }

                if (lineRule == DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto)
                {
                    oxmlStyle.Setters.Add(ElementSetter.Create(Block.LineStackingStrategyProperty, LineStackingStrategy.MaxHeight));
                    oxmlStyle.Setters.Add(ElementSetter.Create(Block.LineHeightProperty, ColorHelper.ParseDouble(oxmlStyle.Spacing.Line.Value) / 240.0 * defaultFontSize));
                }
            }
        }

        #endregion

        #region Compare method

        /// <summary>
        /// Merges paragraphStyle's and styleOf's spacing into targetStyle, with styleOf's values
        /// taking priority side by side. Returns false if either argument is not a ResolvedStyle,
        /// or if paragraphStyle has no spacing; otherwise it returns true.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static bool TryMergeSpacing(Style paragraphStyle, Style styleOf, ResolvedStyle targetStyle)
        {
            var paragraphResolvedStyle = paragraphStyle as ResolvedStyle;
            var styleOfResolvedStyle = styleOf as ResolvedStyle;
            if (paragraphResolvedStyle == null || styleOfResolvedStyle == null)
            {
                return false;
            }

            var paragraphSpacing = paragraphResolvedStyle.Spacing;
            if (paragraphSpacing == null)
            {
                // In this case the target only gets styleOf's spacing element, possibly null, with
                // no setters added.
                targetStyle.Spacing = styleOfResolvedStyle.Spacing;
                return false;
            }

            var styleOfSpacing = styleOfResolvedStyle.Spacing;
            if (styleOfSpacing == null)
            {
                // Only the paragraph has spacing, so it is handed whole to
                // targetStyle.ApplySpacing.
                targetStyle.ApplySpacing(paragraphSpacing);
                return true;
            }

            // Only sides given in twentieths of a point go into this margin. Auto and line-based
            // sides stay 0 here and are only recorded in spacingToSet.
            Thickness thickness = new Thickness(0);

            DocumentFormat.OpenXml.Wordprocessing.SpacingBetweenLines spacingToSet = new DocumentFormat.OpenXml.Wordprocessing.SpacingBetweenLines();

            // If either style has after auto spacing, only styleOf's after values are used, and
            // the paragraph's auto flag itself is never copied. For example, a paragraph with auto
            // spacing and a styleOf with After=120 gives a bottom margin of 6 points times the
            // factor.
            if ((styleOfSpacing.AfterAutoSpacing != null && styleOfSpacing.AfterAutoSpacing.Value)
                || (paragraphSpacing.AfterAutoSpacing != null && paragraphSpacing.AfterAutoSpacing.Value))
            {
                if (styleOfSpacing.AfterAutoSpacing != null && styleOfSpacing.AfterAutoSpacing.Value)
                {
                    spacingToSet.AfterAutoSpacing = styleOfSpacing.AfterAutoSpacing;
                }
                else if (styleOfSpacing.AfterLines != null && styleOfSpacing.AfterLines.HasValue)
                {
                    spacingToSet.AfterLines = styleOfSpacing.AfterLines;
                }
                else if (styleOfSpacing.After != null && styleOfSpacing.After.HasValue)
                {
                    thickness.Bottom = ColorHelper.ParseDouble(styleOfSpacing.After.Value) / 20.0 * ColorHelper.GetPointFactor();
                    spacingToSet.After = styleOfSpacing.After;
                }
            }
            else if (styleOfSpacing.AfterLines != null && styleOfSpacing.AfterLines.HasValue)
            {
                // Without auto spacing, the order is styleOf lines, then paragraph lines, then
                // styleOf twips, then paragraph twips. A line-based value from either style beats
                // a twips value from either.
                spacingToSet.AfterLines = styleOfSpacing.AfterLines;
            }
            else if (paragraphSpacing.AfterLines != null && paragraphSpacing.AfterLines.HasValue)
            {
                spacingToSet.AfterLines = paragraphSpacing.AfterLines;
            }
            else if (styleOfSpacing.After != null && styleOfSpacing.After.HasValue)
            {
                thickness.Bottom = ColorHelper.ParseDouble(styleOfSpacing.After.Value) / 20.0 * ColorHelper.GetPointFactor();
                spacingToSet.After = styleOfSpacing.After;
            }
            else if (paragraphSpacing.After != null && paragraphSpacing.After.HasValue)
            {
                thickness.Bottom = ColorHelper.ParseDouble(paragraphSpacing.After.Value) / 20.0 * ColorHelper.GetPointFactor();
                spacingToSet.After = paragraphSpacing.After;
            }

            // Same priority as the after side: auto spacing on either style limits the choice to
            // styleOf's before values.
            if ((styleOfSpacing.BeforeAutoSpacing != null && styleOfSpacing.BeforeAutoSpacing.Value)
                || (paragraphSpacing.BeforeAutoSpacing != null && paragraphSpacing.BeforeAutoSpacing.Value))
            {
                if (styleOfSpacing.BeforeAutoSpacing != null && styleOfSpacing.BeforeAutoSpacing.Value)
                {
                    spacingToSet.BeforeAutoSpacing = styleOfSpacing.BeforeAutoSpacing;
                }
                else if (styleOfSpacing.BeforeLines != null && styleOfSpacing.BeforeLines.HasValue)
                {
                    spacingToSet.BeforeLines = styleOfSpacing.BeforeLines;
                }
                else if (styleOfSpacing.Before != null && styleOfSpacing.Before.HasValue)
                {
                    thickness.Top = ColorHelper.ParseDouble(styleOfSpacing.Before.Value) / 20.0 * ColorHelper.GetPointFactor();
                    spacingToSet.Before = styleOfSpacing.Before;
                }
            }
            else if (styleOfSpacing.BeforeLines != null && styleOfSpacing.BeforeLines.HasValue)
            {
                spacingToSet.BeforeLines = styleOfSpacing.BeforeLines;
            }
            else if (paragraphSpacing.BeforeLines != null && paragraphSpacing.BeforeLines.HasValue)
            {
                spacingToSet.BeforeLines = paragraphSpacing.BeforeLines;
            }
            else if (styleOfSpacing.Before != null && styleOfSpacing.Before.HasValue)
            {
                thickness.Top = ColorHelper.ParseDouble(styleOfSpacing.Before.Value) / 20.0 * ColorHelper.GetPointFactor();
                spacingToSet.Before = styleOfSpacing.Before;
            }
            else if (paragraphSpacing.Before != null && paragraphSpacing.Before.HasValue)
            {
                thickness.Top = ColorHelper.ParseDouble(paragraphSpacing.Before.Value) / 20.0 * ColorHelper.GetPointFactor();
                spacingToSet.Before = paragraphSpacing.Before;
            }

            // The Line value and its LineRule are taken together from one source, styleOf first.
            // Setters are added only for non-Auto rules, mapped the same way as in
            // ApplyParagraphSpacing.
            if (styleOfSpacing.Line != null && styleOfSpacing.Line.HasValue)
            {
                var styleOfLineRule = DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
                if (styleOfSpacing.LineRule != null && styleOfSpacing.LineRule.HasValue)
                {
                    styleOfLineRule = styleOfSpacing.LineRule.Value;
                }

                if (styleOfLineRule != DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto)
                {
                    targetStyle.Setters.Add(ElementSetter.Create(Block.LineStackingStrategyProperty, styleOfLineRule == DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Exact ? LineStackingStrategy.BlockLineHeight : LineStackingStrategy.MaxHeight));
                    targetStyle.Setters.Add(ElementSetter.Create(Block.LineHeightProperty, ColorHelper.ParseDouble(styleOfSpacing.Line.Value) / 20.0 * ColorHelper.GetPointFactor()));
                }

                spacingToSet.Line = styleOfSpacing.Line;
            }
            else if (paragraphSpacing.Line != null && paragraphSpacing.Line.HasValue)
            {
                var paragraphStyleLineRule = DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
                if (paragraphSpacing.LineRule != null && paragraphSpacing.LineRule.HasValue)
                {
                    paragraphStyleLineRule = paragraphSpacing.LineRule.Value;
                }

                if (paragraphStyleLineRule != DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto)
                {
                    targetStyle.Setters.Add(ElementSetter.Create(Block.LineStackingStrategyProperty, paragraphStyleLineRule == DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Exact ? LineStackingStrategy.BlockLineHeight : LineStackingStrategy.MaxHeight));
                    targetStyle.Setters.Add(ElementSetter.Create(Block.LineHeightProperty, ColorHelper.ParseDouble(paragraphSpacing.Line.Value) / 20.0 * ColorHelper.GetPointFactor()));
                }

                spacingToSet.Line = paragraphSpacing.Line;
            }

            // Always added, so a zero margin is set when no twips side was chosen.
            targetStyle.Setters.Add(ElementSetter.Create(Block.MarginProperty, thickness));

            // A new element replaces the target's spacing, so the source elements are not changed
            // by this merge.
            targetStyle.Spacing = spacingToSet;

            return true;
        }

        #endregion

        #region Empty Paragraph methods

        /// <summary>
        /// Returns true when the stored spacing has an explicit before or after value, in lines or
        /// twips, on a side without auto spacing. Also true when Line is set under the Auto rule.
        /// </summary>
        public static bool HasSpacingOverrides(ResolvedStyle oxmlStyle)
        {
            if (oxmlStyle.Spacing == null)
            {
                return false;
            }

            if (!(oxmlStyle.Spacing.AfterAutoSpacing != null && oxmlStyle.Spacing.AfterAutoSpacing.Value))
            {
                if (oxmlStyle.Spacing.AfterLines != null && oxmlStyle.Spacing.AfterLines.HasValue)
                {
                    return true;
                }

                if (oxmlStyle.Spacing.After != null && oxmlStyle.Spacing.After.HasValue)
                {
                    return true;
                }
            }

            if (!(oxmlStyle.Spacing.BeforeAutoSpacing != null && oxmlStyle.Spacing.BeforeAutoSpacing.Value))
            {
                if (oxmlStyle.Spacing.BeforeLines != null && oxmlStyle.Spacing.BeforeLines.HasValue)
                {
                    return true;
                }

                if (oxmlStyle.Spacing.Before != null && oxmlStyle.Spacing.Before.HasValue)
                {
                    return true;
                }
            }

            if (oxmlStyle.Spacing.Line != null && oxmlStyle.Spacing.Line.HasValue)
            {
                var lineRule = DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
                if (oxmlStyle.Spacing.LineRule != null && oxmlStyle.Spacing.LineRule.HasValue)
                {
                    lineRule = oxmlStyle.Spacing.LineRule.Value;
                }

                // Reached only when no before or after value counted. An Exact or AtLeast line
                // gives false here.
                return lineRule == DocumentFormat.OpenXml.Wordprocessing.LineSpacingRuleValues.Auto;
            }

            return false;
        }

        #endregion

        #region Find methods

        /// <summary>
        /// Returns true when an After or AfterLines value exists and after auto spacing is off.
        /// Auto spacing wins, giving false even when After is set.
        /// </summary>
        public static bool HasAfterSpacing(ResolvedStyle paragraphStyle)
        {
            if (paragraphStyle.Spacing == null)
            {
                return false;
            }

            if (paragraphStyle.Spacing.AfterAutoSpacing != null && paragraphStyle.Spacing.AfterAutoSpacing.Value)
            {
                return false;
            }

            if (paragraphStyle.Spacing.After != null && paragraphStyle.Spacing.After.HasValue)
            {
                return true;
            }

            if (paragraphStyle.Spacing.AfterLines != null && paragraphStyle.Spacing.AfterLines.HasValue)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
