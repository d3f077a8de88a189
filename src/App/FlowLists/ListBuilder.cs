using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using App.Documents;
using App.PictureConversion;
using App.Shapes;
using Level = DocumentFormat.OpenXml.Wordprocessing.Level;

namespace App.FlowLists
{
    /// <summary>
    /// The structure in charge of keeping track of the progress of the list in the document.
    /// </summary>
    internal sealed class ListBuilder
    {
        /// <summary>
        /// Static, so the style name set here is shared by every ListBuilder instance and survives
        /// until Reset or SetListParagraphStyleId changes it.
        /// </summary>
        private static string listParagraphStyleId;

        /// <summary>
        /// Holds the parent list of paragraphs in case of multiple level list across multiple paragraphs.
        /// </summary>
        private List currentList;

        /// <summary>
        /// The structure in charge of numbering on lists (sub-lists included).
        /// </summary>
        private ListMarkerLayout markerLayout = new ListMarkerLayout();

        /// <summary>
        /// Represents the container of each list at every level of indentation. The key is the list format identifier
        /// and the list of parameters keeps all the lists in each level of indentation (one for one each).
        /// </summary>
        private Dictionary<int, List<ListEntry>> listsByNumbering = new Dictionary<int, List<ListEntry>>();

        /// <summary>
        /// Represents the current level of indentation (-1 means that no list is in progress).
        /// </summary>
        private int currentLevel = -1;

        /// <summary>
        /// Represents the identifier of the list format in which we are right now.
        /// </summary>
        private int currentNumberId = -1;

        /// <summary>
        /// Remembers, for one level of one list format, the last list built there and the hanging
        /// indent width applied to its first paragraph.
        /// </summary>
        private class ListEntry
        {
            private List list;
            private double width;

            public List GetList() {
                return this.list;
            }

            public void SetList(List list) {
                this.list = list;
            }

            public double GetWidth() {
                return width;
            }

            public void SetWidth(double value) {
                width = value;
            }
        }

        public ListBuilder() {
        }

        /// <summary>
        /// Gets the name of the style merged into the style of every list paragraph.
        /// </summary>
        public static string GetListParagraphStyleId() {
            return listParagraphStyleId;
        }

        /// <summary>
        /// Sets the name of the style merged into the style of every list paragraph.
        /// </summary>
        public static void SetListParagraphStyleId(string value) {
            ListBuilder.listParagraphStyleId = value;
        }

        /// <summary>
        /// Clears the list structure.
        /// </summary>
        public void Reset() {
            SetListParagraphStyleId(null);
            listsByNumbering.Clear();
            markerLayout.Reset();
            currentNumberId = -1;
            ResetLevel();
        }

        /// <summary>
        /// Places a numbered paragraph in the list it belongs to.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public bool AddParagraph(Paragraph paragraph, ResolvedStyle style, BlockCollection blocks, DocxDocumentLoader loader)
        {
            // A paragraph without numbering ends any list in progress, so the next numbered
            // paragraph starts a fresh top-level list.
            if (style.Numbering == null)
            {
                ResetLevel();
                return false;
            }

            ResolvedStyle levelStyle = style.Numbering.BuildStyle(style, loader);
            if (levelStyle == null)
            {
                return false;
            }

            // Passing null detaches the level style's setters from any owner so it can be merged
            // into the paragraph style below.
            levelStyle.DetachSetters(null);

            // A paragraph carrying the very style of the list level only gets its marker laid out.
            if (levelStyle.StyleId != null && style.StyleId != null && levelStyle.StyleId == style.StyleId)
            {
                ResetLevel();
                return markerLayout.LayoutMarker(paragraph, style, levelStyle, loader);
            }

            Level level = levelStyle.Numbering.CurrentLevel;
            if (level == null)
            {
                return false;
            }

            ResolvedStyle listStyle = style;
            // When a list paragraph style name is set, it is merged first so that the level style
            // merged later takes precedence over it.
            if (GetListParagraphStyleId() != null)
            {
                listStyle = ResolvedStyle.MergeStyles(listStyle, loader.GetStyle(GetListParagraphStyleId()), loader);
            }

            if (listsByNumbering.ContainsKey(style.Numbering.NumberId) == false)
            {
                listsByNumbering.Add(style.Numbering.NumberId, new List<ListEntry>());
            }

            List<ListEntry> entries = listsByNumbering[style.Numbering.NumberId];
            // Pads the entries so that indexing by the level index is always valid; a level index
            // of 3 on an empty collection adds four entries.
            while (levelStyle.Numbering.LevelIndex >= entries.Count)
            {
                entries.Add(new ListEntry());
            }

            listStyle = ResolvedStyle.MergeStyles(listStyle, levelStyle, loader);
            // No list is in progress, so the level is taken from the paragraph before StartList,
            // which indexes entries by currentLevel.
            if (currentLevel == -1)
            {
                // First list item after a non list paragraph.
                currentLevel = listStyle.Numbering.LevelIndex;
                return StartList(listStyle, paragraph, style, blocks, entries);
            }

            if (listStyle.Numbering.LevelIndex == currentLevel)
            {
                // Same level of indentation: continue the current list if it uses the same format.
                if (currentNumberId == listStyle.Numbering.NumberId)
                {
                    // A zero indent with no list only adjusts the paragraph's own hanging indent;
                    // the item joins the existing list without a new marker width.
                    NumberingContext.ApplyHangingIndent(paragraph, style, null, 0);
                    currentList.ListItems.Add(new ListItem(paragraph));
                    return true;
                }

                return StartList(listStyle, paragraph, style, blocks, entries);
            }

            if (listStyle.Numbering.LevelIndex > currentLevel)
            {
                #region Increment

                // A deeper level from another list format cannot nest into the current list, so a
                // new top-level list is started instead.
                if (currentNumberId != listStyle.Numbering.NumberId)
                {
                    currentLevel = listStyle.Numbering.LevelIndex;
                    return StartList(listStyle, paragraph, style, blocks, entries);
                }

                // Skipping levels, such as going from 0 to 2, has no parent item at the skipped
                // level, so a separate list is started at the new level.
                if (listStyle.Numbering.LevelIndex != currentLevel + 1)
                {
                    currentLevel = listStyle.Numbering.LevelIndex;
                    return StartList(listStyle, paragraph, style, blocks, entries);
                }

                // The level of indentation is incremented by one unit, a new list is nested in the last item.
                InheritFontSetters(listStyle, paragraph);
                currentLevel = listStyle.Numbering.LevelIndex;
                List nestedList = new List();
                nestedList.Style = listStyle;

                // Continue the numbering of the previous list of this level when the level doesn't restart.
                if (entries[currentLevel].GetList() != null && entries[currentLevel].GetList().MarkerStyle == nestedList.MarkerStyle &&
                    level.LevelRestart != null && level.LevelRestart.Val != null && level.LevelRestart.Val.Value == 0)
                {
                    // CountItems follows the Tag chain, so after lists of 3 and 2 items at this
                    // level the new list starts at 6.
                    nestedList.StartIndex = CountItems(entries[currentLevel].GetList()) + 1;
                    nestedList.Tag = entries[currentLevel].GetList();
                }

                // Sums the marker widths of all outer levels; with widths 18 and 20 at levels 0
                // and 1, a level 2 list is indented by 38.
                double indent = 0;
                for (int index = listStyle.Numbering.MinLevelIndex; index < listStyle.Numbering.LevelIndex; index++)
                {
                    indent += entries[index].GetWidth();
                }

                // The width stored here becomes the indent contribution of this level for any
                // deeper list nested later.
                entries[currentLevel].SetList(nestedList);
                entries[currentLevel].SetWidth(NumberingContext.ApplyHangingIndent(paragraph, style, nestedList, indent));
                nestedList.ListItems.Add(new ListItem(paragraph));
                AdjustMarkerFont(nestedList);
                // Nesting inside the last item of the current list makes the sub-list follow that
                // item's content.
                currentList.ListItems.LastListItem.Blocks.Add(nestedList);

                // Store the current list in case of document with several multilevel lists.
                currentList = nestedList;
                return true;

                #endregion Increment
            }

            #region Decrement

            // Returning to the outermost level starts a new top-level list; StartList may still
            // continue its numbering from the entry at that level.
            if (listStyle.Numbering.LevelIndex == listStyle.Numbering.MinLevelIndex)
            {
                currentLevel = listStyle.Numbering.LevelIndex;
                return StartList(listStyle, paragraph, style, blocks, entries);
            }

            // Jumping up more than one level has no direct parent list to resume, so a new list is
            // started at that level.
            if (listStyle.Numbering.LevelIndex != currentLevel - 1)
            {
                currentLevel = listStyle.Numbering.LevelIndex;
                return StartList(listStyle, paragraph, style, blocks, entries);
            }

            if (currentNumberId != listStyle.Numbering.NumberId)
            {
                currentLevel = listStyle.Numbering.LevelIndex;
                return StartList(listStyle, paragraph, style, blocks, entries);
            }

            // The level of indentation is decremented by one unit, continue the parent list.
            ListItem parentItem = currentList.Parent as ListItem;
            if (parentItem == null)
            {
                return false;
            }

            List parentList = parentItem.Parent as List;
            if (parentList == null)
            {
                return false;
            }

            // Resuming the parent list leaves the entry of the level just left unchanged, so a
            // later list at that level can continue its numbering.
            currentLevel = listStyle.Numbering.LevelIndex;
            currentList = parentList;
            NumberingContext.ApplyHangingIndent(paragraph, style, null, 0);
            currentList.ListItems.Add(new ListItem(paragraph));
            return true;

            #endregion Decrement
        }

        /// <summary>
        /// Retrieves the numbers in a list restarted.
        /// </summary>
        /// <param name="list">
        /// The list to be restarted.
        /// </param>
        /// <returns>
        /// The highest number on the list.
        /// </returns>
        private static int CountItems(List list)
        {
            // Each continued list points through Tag to the list it continues, so the count adds
            // up the whole chain.
            List previousList = list.Tag as List;
            if (previousList != null)
            {
                return list.ListItems.Count + CountItems(previousList);
            }

            return list.ListItems.Count;
        }

        /// <summary>
        /// Applies the font parameters of the list style to the inlines of the paragraph.
        /// </summary>
        ///
        /// <param name="style">
        /// The style of the list.
        /// </param>
        ///
        /// <param name="paragraph">
        /// The paragraph on which the style will be applied.
        /// </param>
        private static void InheritFontSetters(ResolvedStyle style, Paragraph paragraph)
        {
            // The inheritance is skipped for a null style; colour and weight are removed after the
            // three inherited properties are copied.
            if (style == null)
            {
                return;
            }

            // Font type.
            if (style.FindSetter(TextElement.FontFamilyProperty) == null)
            {
                style.InheritSetterToInlines<FrameworkContentElement>(paragraph.Inlines, TextElement.FontFamilyProperty);
            }

            // Font size.
            if (style.FindSetter(TextElement.FontSizeProperty) == null)
            {
                style.InheritSetterToInlines<FrameworkContentElement>(paragraph.Inlines, TextElement.FontSizeProperty);
            }

            // Font style.
            if (style.FindSetter(TextElement.FontStyleProperty) == null)
            {
                style.InheritSetterToInlines<FrameworkContentElement>(paragraph.Inlines, TextElement.FontStyleProperty);
            }

            // Font color.
            style.RemoveSetter(style.FindSetter(TextElement.ForegroundProperty), false);

            // Font weight.
            style.RemoveSetter(style.FindSetter(TextElement.FontWeightProperty), false);
        }

        /// <summary>
        /// Adjusts the font of the list markers according to the marker style.
        /// </summary>
        /// <param name="list">
        /// The list whose markers are adjusted.
        /// </param>
        private static void AdjustMarkerFont(List list)
        {
            switch (list.MarkerStyle)
            {
                case TextMarkerStyle.Disc:
                    // Filled bullets are drawn smaller and upright.
                    list.FontSize *= 2.0 / 3.0;
                    list.FontStyle = FontStyles.Normal;
                    break;

                case TextMarkerStyle.Circle:
                    // Hollow bullets are drawn upright.
                    list.FontStyle = FontStyles.Normal;
                    break;
            }
        }

        /// <summary>
        /// Starts a new list at the current level of indentation and adds it to the document's body.
        /// </summary>
        /// <param name="listStyle">
        /// The style of the new list.
        /// </param>
        /// <param name="paragraph">
        /// The paragraph that becomes the first item of the list.
        /// </param>
        /// <param name="style">
        /// The style of the paragraph.
        /// </param>
        /// <param name="blocks">
        /// The blocks where the list has to be placed.
        /// </param>
        /// <param name="entries">
        /// Contains the structure of the visited lists.
        /// </param>
        /// <returns>
        /// Always <c>true</c>.
        /// </returns>
        private bool StartList(ResolvedStyle listStyle, Paragraph paragraph, ResolvedStyle style, BlockCollection blocks, List<ListEntry> entries)
        {
            // When another list format interrupts at a nested level, the remembered list at this
            // level is dropped so numbering there restarts; the outermost level keeps its entry.
            if (currentNumberId != -1 && currentNumberId != listStyle.Numbering.NumberId &&
                listStyle.Numbering.LevelIndex != listStyle.Numbering.MinLevelIndex)
            {
                entries[currentLevel].SetList(null);
            }

            InheritFontSetters(listStyle, paragraph);
            currentNumberId = listStyle.Numbering.NumberId;
            currentList = new List();
            currentList.Style = listStyle;
            // The indent is 0 because a new list is not nested inside another; the returned width
            // is kept for deeper levels.
            entries[currentLevel].SetWidth(NumberingContext.ApplyHangingIndent(paragraph, style, currentList, 0));

            // Continue the numbering of the previous list of this level when its markers are alike.
            if (entries[currentLevel].GetList() != null && entries[currentLevel].GetList().MarkerStyle == currentList.MarkerStyle)
            {
                currentList.StartIndex = CountItems(entries[currentLevel].GetList()) + 1;
                currentList.Tag = entries[currentLevel].GetList();
            }

            entries[currentLevel].SetList(currentList);
            currentList.ListItems.Add(new ListItem(paragraph));
            AdjustMarkerFont(currentList);
            blocks.Add(currentList);
            return true;
        }

        /// <summary>
        /// Cleans the structure that we use to keep track of the lists processed.
        /// </summary>
        private void ResetLevel()
        {
            // Only the in-progress list state is cleared; the remembered lists per format and
            // level remain for later continuation.
            if (currentLevel != -1)
            {
                currentLevel = -1;
                currentList = null;
            }
        }
    }
}
