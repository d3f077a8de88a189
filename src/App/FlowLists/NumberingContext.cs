#define CODE_ANALYSIS
using App.PictureConversion;
using App.Shapes;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.FlowLists
{
    /// <summary>
    /// Provides access to the contents of a WordprocessingML NumberingInstance element.
    /// </summary>
    internal sealed class NumberingContext
    {
        public NumberingContext(NumberingInstance abstractNumberingInstance, AbstractNum abstractNum)
        {
            this.numberingInstance = abstractNumberingInstance;
            this.abstractNum = abstractNum;

            // Index -1 means no level chosen yet; BuildStyle may then pick one by matching the
            // paragraph style.
            this.i_LevelIndex = -1;
            this.i_MinLevelIndex = 0;
        } //  ctor

        private NumberingInstance numberingInstance;
        private AbstractNum abstractNum;

        private int i_LevelIndex;
        /// <summary>
        /// Gets the current index applied to retrieve related Level or LevelOverride elements.
        /// </summary>
        public int LevelIndex { get { return this.i_LevelIndex; } }

        private int i_MinLevelIndex;
        /// <summary>
        /// Gets the lowest level index defined by the abstract numbering.
        /// </summary>
        public int MinLevelIndex { get { return this.i_MinLevelIndex; } }

        /// <summary>
        /// Gets the NumberingID for this numbering instance.
        /// </summary>
        public Int32 NumberId
        {
            // Throws if the instance has no NumberID attribute, since the nullable value is read
            // unchecked.
            get { return this.numberingInstance.NumberID.Value; }
        }  //  NumberId

        /// <summary>
        /// Gets the Level element for the current Indent Level.
        /// </summary>
        public Level CurrentLevel
        {
            get
            {
                foreach (OpenXmlElement d in this.abstractNum.Elements())
                {
                    Level l = d as Level;
                    // Returns the first Level whose index matches; with index -1 no real level
                    // matches and null is returned.
                    if (l != null && l.LevelIndex != null && l.LevelIndex.HasValue && l.LevelIndex.Value == this.i_LevelIndex)
                    {
                        return l;
                    }  //  if
                } // foreach

                return null;
            } //  get
        }  //  CurrentLevel

        /// <summary>
        /// Gets the Level of the LevelOverride element for the current Indent Level if there is any.
        /// </summary>
        public Level LevelOverride
        {
            get
            {
                foreach (OpenXmlElement d in (OpenXmlCompositeElement)this.numberingInstance)
                {
                    LevelOverride l = d as LevelOverride;
                    // Unlike CurrentLevel this does not check HasValue, so an override with an
                    // empty index attribute throws when compared.
                    if (l != null && l.LevelIndex != null && l.LevelIndex.Value == this.i_LevelIndex)
                    {
                        return l.Level;
                    }  //  if
                } // foreach

                return null;
            } //  get
        }  //  LevelOverride

        /// <summary>
        /// Chooses between two numbering contexts.
        /// </summary>
        /// <param name="x">New numbering instance.</param>
        /// <param name="y">Found numbering instance.</param>
        /// <returns>Returns the winner numbering instance, the one that will be used to retrieve the appropriate Level element.</returns>
        public static NumberingContext SelectPreferred(NumberingContext x, NumberingContext y)
        {
            if (x == null) return y;
            if (y == null) return x;
            // Different abstract numberings mean the found context y wins outright, regardless of
            // level.
            if (x.abstractNum.AbstractNumberId.Value != y.abstractNum.AbstractNumberId.Value) return y;
            // Within the same abstract numbering the deeper level wins, and ties keep the new
            // context x.
            if (y.i_LevelIndex > x.i_LevelIndex) return y;
            return x;
        } //  SelectPreferred

        /// <summary>
        /// Moves the paragraph indent onto the list and returns the resulting list offset.
        /// </summary>
        /// <param name="pa">Paragraph being converted into a ListItem.</param>
        /// <param name="context">Style of the paragraph.</param>
        /// <param name="list">List to which this item belongs to.</param>
        /// <param name="extraPadding">Extra padding to be removed from the list.</param>
        public static double ApplyHangingIndent(System.Windows.Documents.Paragraph pa, ResolvedStyle context, List list, double extraPadding)
        {
            double offset = 0.0;
            Thickness paragraphPadding = pa.Padding;

            // Any direction other than left-to-right is handled as right-to-left, working on the
            // right padding.
            bool isRTL = pa.FlowDirection != FlowDirection.LeftToRight;

            if (!isRTL)
            {
                if (list != null)
                {
                    Thickness listPadding = list.Padding;
                    ElementSetter s = context.FindSetter(Block.PaddingProperty);
                    // IsFinal on the style's padding setter means the paragraph's own indent
                    // moves to the list.
                    if (s != null && s.IsFinal)
                    {
                        // The paragraph padding is taken over by the list.
                        if (extraPadding > 0.0 && paragraphPadding.Left >= extraPadding)
                            list.Padding = new Thickness(paragraphPadding.Left - extraPadding, listPadding.Top, listPadding.Right, listPadding.Bottom);
                        else
                            list.Padding = new Thickness(paragraphPadding.Left, listPadding.Top, listPadding.Right, listPadding.Bottom);
                    }
                    else if (extraPadding > 0.0 && listPadding.Left >= extraPadding)
                    {
                        list.Padding = new Thickness(listPadding.Left - extraPadding, listPadding.Top, listPadding.Right, listPadding.Bottom);
                    }  //  if-else
                    // The returned offset is the list's final left padding, or zero when there is
                    // no list.
                    offset = list.Padding.Left;
                }  //  if

                // As we are maintaining the position, zero out the paragraph padding.
                pa.Padding = new Thickness(0.0, paragraphPadding.Top, paragraphPadding.Right, paragraphPadding.Bottom);
            }
            else
            {
                if (list != null)
                {
                    Thickness listPadding = list.Padding;
                    ElementSetter s = context.FindSetter(Block.PaddingProperty);
                    if (s != null && s.IsFinal)
                    {
                        // The paragraph padding is taken over by the list.
                        if (extraPadding > 0.0 && paragraphPadding.Right >= extraPadding)
                            list.Padding = new Thickness(listPadding.Left, listPadding.Top, paragraphPadding.Right - extraPadding, listPadding.Bottom);
                        else
                            list.Padding = new Thickness(listPadding.Left, listPadding.Top, paragraphPadding.Right, listPadding.Bottom);
                    }
                    else if (extraPadding > 0.0 && listPadding.Right >= extraPadding)
                    {
                        list.Padding = new Thickness(listPadding.Left, listPadding.Top, listPadding.Right - extraPadding, listPadding.Bottom);
                    }  //  if-else
                    // For right-to-left text the offset is the final right padding instead.
                    offset = list.Padding.Right;
                }  //  if

                // As we are maintaining the position, zero out the paragraph padding.
                pa.Padding = new Thickness(paragraphPadding.Left, paragraphPadding.Top, 0.0, paragraphPadding.Bottom);
            } //  if-else

            // As we are maintaining the position, zero out the paragraph textindent.
            pa.TextIndent = 0.0;

            return offset;
        } //  ApplyHangingIndent

        /// <summary>
        /// Gets the style of the list item for this indent level.
        /// </summary>
        /// <param name="pListStyle">Style of the paragraph holding the list item.</param>
        /// <param name="context">Current conversion context.</param>
        /// <returns>The style for this indent level, or null if there is none.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public ResolvedStyle BuildStyle(ResolvedStyle pListStyle, DocxDocumentLoader context)
        {
            // If the list item has no named style and no level is requested, there is no list style.
            if (this.i_LevelIndex == -1 && pListStyle.StyleId == null)
            {
                return null;
            }  //  if

            Level l = null;
            TextMarkerStyle textMarkerStyle;
            LevelJustification levelJustification;
            System.Windows.TextAlignment textAlignment;
            String paragraphStyleIdInLevel = null;
            PreviousParagraphProperties previousParagraphProperties;
            NumberingSymbolRunProperties numberingSymbolRunProperties;
            ResolvedStyle listItemStyle = null;

            // Abstract numberings can have several indent levels.
            foreach (OpenXmlElement c in this.abstractNum.Elements())
            {
                l = c as Level;
                if (l != null && l.LevelIndex != null && l.LevelIndex.HasValue)
                {
                    // A level is picked by paragraph style only while none is set; the first
                    // matching Level fixes i_LevelIndex for this and later calls.
                    if (this.i_LevelIndex == -1 && l.ParagraphStyleIdInLevel != null && l.ParagraphStyleIdInLevel.Val != null && l.ParagraphStyleIdInLevel.Val.HasValue)
                    {
                        if (l.ParagraphStyleIdInLevel.Val.Value == pListStyle.StyleId)
                        {
                            this.i_LevelIndex = l.LevelIndex.Value;
                        }  //  if
                    }  //  if

                    // Because i_LevelIndex may have just been set above, the same Level that
                    // matched by style is processed on this pass.
                    if (l.LevelIndex.Value == this.i_LevelIndex)
                    {
                        // A fresh style is created only for the matching level; if none matches,
                        // null is returned.
                        listItemStyle = new ResolvedStyle(this.abstractNum);
                        if (l.StartNumberingValue != null && l.StartNumberingValue.Val != null && l.StartNumberingValue.Val.HasValue)
                        {
                            listItemStyle.Setters.Add(ElementSetter.Create(global::System.Windows.Documents.List.StartIndexProperty, l.StartNumberingValue.Val.Value));
                        } //  if

                        // Values of the level override take precedence over the level.
                        Level currentOverride = this.LevelOverride;

                        // Each property falls back to the base Level separately, so an override
                        // may replace only some of them.
                        NumberingFormat lvlOverrideNumberingFormat = currentOverride != null && currentOverride.NumberingFormat != null
                            ? currentOverride.NumberingFormat : l.NumberingFormat;

                        LevelText lvlOverrideLevelText = currentOverride != null && currentOverride.LevelText != null
                            ? currentOverride.LevelText : l.LevelText;

                        textMarkerStyle = App.Documents.NumberingConverter.GetMarkerStyle(lvlOverrideNumberingFormat, lvlOverrideLevelText);
                        // A None marker adds no setter, leaving the list's own default marker in
                        // place.
                        if (textMarkerStyle != TextMarkerStyle.None)
                        {
                            listItemStyle.Setters.Add(ElementSetter.Create(global::System.Windows.Documents.List.MarkerStyleProperty, textMarkerStyle));
                        }  //  if

                        levelJustification = currentOverride != null && currentOverride.LevelJustification != null
                            ? currentOverride.LevelJustification : l.LevelJustification;
                        if (levelJustification != null && levelJustification.Val != null && levelJustification.Val.HasValue)
                        {
                            // Any justification other than center or right, including start and
                            // both, maps to left alignment.
                            textAlignment = System.Windows.TextAlignment.Left;
                            switch (levelJustification.Val.Value)
                            {
                                case LevelJustificationValues.Center:
                                    textAlignment = System.Windows.TextAlignment.Center;
                                    break;
                                case LevelJustificationValues.Right:
                                    textAlignment = System.Windows.TextAlignment.Right;
                                    break;
                            } //  switch
                            listItemStyle.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, textAlignment));
                        }  //  if

                        paragraphStyleIdInLevel = null;

                        // The ParagraphStyle can be overridden.
                        ParagraphStyleIdInLevel lvlOverrideParagraphStyleIdInLevel = currentOverride != null && currentOverride.ParagraphStyleIdInLevel != null
                            ? currentOverride.ParagraphStyleIdInLevel : l.ParagraphStyleIdInLevel;

                        if (lvlOverrideParagraphStyleIdInLevel != null && lvlOverrideParagraphStyleIdInLevel.Val != null && lvlOverrideParagraphStyleIdInLevel.Val.HasValue)
                        {
                            // assign it here only to return it, do not merge the style.
                            paragraphStyleIdInLevel = lvlOverrideParagraphStyleIdInLevel.Val.Value;
                        }  //  if

                        previousParagraphProperties = currentOverride != null && currentOverride.PreviousParagraphProperties != null
                           ? currentOverride.PreviousParagraphProperties : l.PreviousParagraphProperties;

                        if (previousParagraphProperties != null)
                        {
                            // Merging replaces listItemStyle, so setters added earlier survive
                            // only as far as MergeStyles keeps them.
                            listItemStyle = ResolvedStyle.MergeStyles(listItemStyle, ParagraphConverter.BuildStyleFromPreviousProperties(previousParagraphProperties, context), context);
                        }  //  if

                        numberingSymbolRunProperties = currentOverride != null && currentOverride.NumberingSymbolRunProperties != null
                            ? currentOverride.NumberingSymbolRunProperties : l.NumberingSymbolRunProperties;

                        if (numberingSymbolRunProperties != null)
                        {
                            listItemStyle = ResolvedStyle.MergeStyles(listItemStyle, DocumentBorders.RunConverter.CreateNumberingSymbolStyle(numberingSymbolRunProperties, context), context);
                        }  //  if

                        // do not compensate the indent when the level style matches the paragraph style.
                        if (paragraphStyleIdInLevel == null || pListStyle.StyleId == null || paragraphStyleIdInLevel != pListStyle.StyleId)
                        {
                            ElementSetter s = listItemStyle.FindSetter(global::System.Windows.Documents.Paragraph.TextIndentProperty);
                            if (s != null)
                            {
                                double paragraphLeftOffset = (double)s.Value;
                                // Only a negative text indent (a hanging indent) is converted;
                                // zero or positive indents stay unchanged.
                                if (paragraphLeftOffset < 0)
                                {
                                    // Note: a negative text indent becomes the marker offset.
                                    double myTextIndent = -paragraphLeftOffset;

                                    // grab based indent at this index level.
                                    double firstLineLeftIndent = context.GetTextMeasurer().MeasureListIndent(listItemStyle);
                                    if (firstLineLeftIndent != 0.0)
                                    {
                                        // The base indent is subtracted only when smaller, e.g. a
                                        // hanging indent of 18 with a base indent of 6 gives a
                                        // marker offset of 12.
                                        if (firstLineLeftIndent < myTextIndent)
                                            myTextIndent -= firstLineLeftIndent;
                                    }  //  if

                                    // The setter is retargeted in place, so the style no longer
                                    // carries a text indent for this level.
                                    s.Property = global::System.Windows.Documents.List.MarkerOffsetProperty;
                                    s.Value = myTextIndent;
                                }  //  if
                            }  //  if
                        }  //  if

                        if (paragraphStyleIdInLevel != null)
                        {
                            listItemStyle.StyleId = paragraphStyleIdInLevel;
                        } //  if

                        // The style keeps a reference to this context so later steps can reach the
                        // chosen numbering level.
                        listItemStyle.Numbering = this;

                        // Only the first matching level is used; later Level elements with the
                        // same index are ignored.
                        break;  //  exit the foreach loop
                    } //  if
                }  //  if
            } //  foreach

            return listItemStyle;
        } //  BuildStyle

        /// <summary>
        /// Sets the current Indent Level information.
        /// </summary>
        /// <param name="indentLevel">The indent Level.</param>
        /// <returns>A new numbering context for the specified level.</returns>
        public NumberingContext WithLevel(int indentLevel)
        {
            NumberingContext n = new NumberingContext(this.numberingInstance, this.abstractNum);
            // The new context shares the numbering instance and abstract numbering, so this
            // context keeps its own level.
            n.i_LevelIndex = indentLevel;

            // If the abstract numbering has no indexed Level, MinLevelIndex stays at int.MaxValue.
            int startLevel = int.MaxValue;
            foreach (OpenXmlElement d in n.abstractNum.Elements())
            {
                Level l = d as Level;
                if (l != null && l.LevelIndex != null && l.LevelIndex.HasValue && l.LevelIndex.Value < startLevel)
                {
                    startLevel = l.LevelIndex.Value;
                } //  if
            } // foreach

            n.i_MinLevelIndex = startLevel;
            return n;
        } //  WithLevel
    } //  NumberingContext
}
