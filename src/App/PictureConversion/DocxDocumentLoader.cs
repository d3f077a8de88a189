/*
 * Turns a WordprocessingML package read from a stream into a WPF FlowDocument, and serves as the
 * shared context that the paragraph, run, list and table converters call back into. Load opens the
 * package and runs ConvertImpl. That method first reads document settings, section page size and
 * margins, numbering definitions and styles into instance state. It then converts body paragraphs
 * and tables in order, sizes the page padding against the converted tables, and finally clears the
 * converters' state. The lookup methods (GetStyle, GetNumbering, GetThemeFont, MapThemeColor) only
 * return data once the settings, numbering and style passes have filled that state.
 */
namespace App.PictureConversion
{
   using System;
   using System.IO;
   using System.Windows.Documents;
   using DocumentFormat.OpenXml;
   using DocumentFormat.OpenXml.Packaging;
   using DocumentFormat.OpenXml.Wordprocessing;
   using System.Reflection;
   using System.Collections.Generic;
   using System.Windows;
   using System.Diagnostics.CodeAnalysis;
   using App.FlowLists;
   using App.Shapes;
   using App.Documents;
   using DocumentBorders;
   using DocumentBorders2;
   using Size = System.Windows.Size;
   using WpfTable = System.Windows.Documents.Table;
   using WpfParagraph = System.Windows.Documents.Paragraph;
   using WordParagraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
   using WordTable = DocumentFormat.OpenXml.Wordprocessing.Table;
   using WordStyle = DocumentFormat.OpenXml.Wordprocessing.Style;

   /// <summary>Converts an office wordprocessing document to a WPF FlowDocument</summary>
   internal sealed class DocxDocumentLoader : IDisposable
   {
      /// <summary>
      /// Open package; kept after Load only when the load was editable, otherwise disposed and set
      /// back to null.
      /// </summary>
      private WordprocessingDocument document;
      private FlowDocument flowDocument;
      /// <summary>
      /// Built from the input stream in Load, after the package opened without error.
      /// </summary>
      private SizeHolder documentSize;
      /// <summary>
      /// StyleId to ResolvedStyle, filled by ProcessStyles and emptied by ResetConverters after
      /// each conversion.
      /// </summary>
      private ResourceDictionary styleDictionary;
      /// <summary>
      /// Boxed int NumberID to NumberingContext, filled by ProcessNumberingDefinitions;
      /// GetNumbering must look it up with an int key to match.
      /// </summary>
      private ResourceDictionary listHandlerDictionary;
      private PageSettings pageSettings;
      /// <summary>
      /// Holds the page size, page margin and theme colour pairs read from the document, consumed
      /// by ContentSize, ConvertImpl, ProcessPageSize and MapThemeColor.
      /// </summary>
      private SectionProperties2 sectionProperties;
      private TextMeasurer textMeasurer;
      private ParagraphConverter paragraphConverter;
      private ListBuilder listBuilder;
      private TableConverter tableConverter;
      private ShapetypeRegistry shapetypeRegistry;

      /// <summary>Initializes an instance of the DocxDocumentLoader class.</summary>
      public DocxDocumentLoader()
      {
         // Created empty so lookups work before any Load; conversion refills and clears them each
         // time.
         this.styleDictionary = new ResourceDictionary();
         this.listHandlerDictionary = new ResourceDictionary();
         this.pageSettings = new PageSettings();
         this.sectionProperties = new SectionProperties2();
         // The measurer starts with the default page size; ConvertImpl replaces the viewport when
         // the section gives its own size.
         this.textMeasurer = new TextMeasurer(this.pageSettings.GetPageSize());
         this.paragraphConverter = new ParagraphConverter();
         this.listBuilder = new ListBuilder();
         this.tableConverter = new TableConverter();
         SetShapetypeRegistry(new ShapetypeRegistry());
      }

      /// <summary>The currently open wordprocessing document</summary>
      public WordprocessingDocument GetWordDocument()
      {
         return this.document;
      }

      /// <summary>The resulting FlowDocument</summary>
      [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reserved for future.")]
      public FlowDocument Document
      {
         // Null until an editable Load finishes; read-only loads return their result without
         // storing it here.
         get
         {
            return this.flowDocument;
         }
      }

      /// <summary>Holds the size of the opened document stream</summary>
      public SizeHolder GetDocumentSize()
      {
         return this.documentSize;
      }

      /// <summary>Page settings</summary>
      public PageSettings GetPageSettings()
      {
         return this.pageSettings;
      }

      /// <summary>Measures text and elements</summary>
      public TextMeasurer GetTextMeasurer()
      {
         return this.textMeasurer;
      }

      /// <summary>Converts paragraphs</summary>
      public ParagraphConverter GetParagraphConverter()
      {
         return this.paragraphConverter;
      }

      /// <summary>Builds lists</summary>
      public ListBuilder GetListBuilder()
      {
         return this.listBuilder;
      }

      /// <summary>Converts tables</summary>
      public TableConverter GetTableConverter()
      {
         return this.tableConverter;
      }

      /// <summary>Registry of shape types</summary>
      public ShapetypeRegistry GetShapetypeRegistry()
      {
         return this.shapetypeRegistry;
      }

      private void SetShapetypeRegistry(ShapetypeRegistry registry)
      {
         this.shapetypeRegistry = registry;
      }

      /// <summary>Page size without the page margins</summary>
      [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reserved for future.")]
      public Size ContentSize
      {
         // Follows the same sizing as ConvertImpl and ProcessPageSize, but also subtracts top and
         // bottom margins. Each margin is removed only while it is smaller than what is left.
         get
         {
            // Falls back to the PageSettings size when the section has no complete width and
            // height.
            Size size = this.pageSettings.GetPageSize();

            PageSize sectionPageSize = this.sectionProperties.GetPageSize();
            if(sectionPageSize != null && sectionPageSize.Width != null && sectionPageSize.Width.HasValue
               && sectionPageSize.Height != null && sectionPageSize.Height.HasValue)
            {
               // Page sizes are in twentieths of a point, so integer division by 20 gives whole
               // points before scaling. For example, 12240 by 15840 becomes 612 by 792 points,
               // each times the point factor.
               size.Width = sectionPageSize.Width.Value / 20u * ColorHelper.GetPointFactor();
               size.Height = sectionPageSize.Height.Value / 20u * ColorHelper.GetPointFactor();
            }

            PageMargin pageMargin = this.sectionProperties.GetPageMargin();
            if(pageMargin != null)
            {
               if(pageMargin.Left != null && pageMargin.Left.HasValue)
               {
                  double leftPad = pageMargin.Left.Value / 20u * ColorHelper.GetPointFactor();

                  // With 1440 left and right margins (72 points each), a 612-point width leaves
                  // 468 points times the factor. A margin as wide as the page is ignored rather
                  // than driving the size to zero or below.
                  if(leftPad < size.Width)
                     size.Width -= leftPad;
               }
               if(pageMargin.Top != null && pageMargin.Top.HasValue)
               {
                  // Top and bottom margins are signed values, so this divides by a signed 20
                  // rather than 20u; the result is still truncated to whole points.
                  double topPad = pageMargin.Top.Value / 20 * ColorHelper.GetPointFactor();

                  if(topPad < size.Height)
                     size.Height -= topPad;
               }
               if(pageMargin.Right != null && pageMargin.Right.HasValue)
               {
                  double rightPad = pageMargin.Right.Value / 20u * ColorHelper.GetPointFactor();

                  if(rightPad < size.Width)
                     size.Width -= rightPad;
               }

               if(pageMargin.Bottom != null && pageMargin.Bottom.HasValue)
               {
                  double bottomPad = pageMargin.Bottom.Value / 20 * ColorHelper.GetPointFactor();

                  if(bottomPad < size.Height)
                     size.Height -= bottomPad;
               }
            }
            return size;
         }
      }

      /// <summary>Determines if a stream is an OpenXml document</summary>
      public static bool IsDocxStream(Stream Data)
      {
         // Delegates the format check to DocxDetector and does not open a package.
         return new DocxDetector(Data).IsWordDocument();
      }

      #region IDisposable
      /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources</summary>
      public void Dispose()
      {
         // Releases the package and drops the dictionaries, measurer and settings. The converters
         // and shape registry stay referenced.
         if(this.document != null)
            this.document.Dispose();

         this.styleDictionary = null;
         this.listHandlerDictionary = null;
         this.textMeasurer = null;
         this.pageSettings = null;
         this.sectionProperties = null;

         // Call the System.GC.SuppressFinalize method to request that the system not call the Finalize method for the specified object.
         GC.SuppressFinalize(this);
      }
      #endregion

      /// <summary>Converts a wordprocessing document to a FlowDocument</summary>
      public FlowDocument Load(Stream Data, bool IsEditable)
      {
         // A null stream yields null with no change to the loader's state.
         if(Data == null)
            return null;

         try
         {
            // Any package from an earlier Load is disposed before the new one is opened.
            if(this.document != null)
               this.document.Dispose();

            // IsEditable is passed as the package's editable flag. The same flag decides below
            // whether the package stays open.
            this.document = WordprocessingDocument.Open(Data, IsEditable);
            this.documentSize = new SizeHolder(Data);
         }
         catch(OpenXmlPackageException)
         {
            // Unreadable or non-package input is reported as a null result instead of an
            // exception.
            return null;
         }
         catch(FileFormatException)
         {
            return null;
         }

         // Conversion reads from this.document, so it must run before the read-only branch
         // disposes the package.
         FlowDocument flowDocument = ConvertImpl();
         if(IsEditable)
            this.flowDocument = flowDocument;
         else
         {
            this.document.Dispose();
            this.document = null;
         }

         return flowDocument;
      }

      /// <summary>Converts a theme font to a normal font name e.g. "Calibri"</summary>
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
      public string GetThemeFont(ThemeFontValues ThemeFontValue)
      {
         // Reads the theme part of the open package, so it needs a successful Load first; every
         // missing link in the theme chain returns null.
         ThemePart themePart = this.document.MainDocumentPart.ThemePart;

         if(themePart == null || themePart.Theme == null || themePart.Theme.ThemeElements == null || themePart.Theme.ThemeElements.FontScheme == null)
            return null;

         switch(ThemeFontValue)
         {
            // Minor ASCII and HighAnsi both resolve to the minor scheme's Latin typeface; the
            // major cases below use the major scheme the same way.
            case ThemeFontValues.MinorAscii:
            case ThemeFontValues.MinorHighAnsi:
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont.LatinFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MinorFont.LatinFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MinorFont.LatinFont.Typeface.ToString();
            case ThemeFontValues.MajorAscii:
            case ThemeFontValues.MajorHighAnsi:
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont.LatinFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MajorFont.LatinFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MajorFont.LatinFont.Typeface.ToString();
            // Bidi values resolve to the complex script typeface of the minor or major scheme.
            case ThemeFontValues.MinorBidi:
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont.ComplexScriptFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MinorFont.ComplexScriptFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MinorFont.ComplexScriptFont.Typeface.ToString();
            case ThemeFontValues.MajorBidi:
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont.ComplexScriptFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MajorFont.ComplexScriptFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MajorFont.ComplexScriptFont.Typeface.ToString();
            // East Asian values resolve to the East Asian typeface; any other theme font value
            // falls to the default branch and yields null.
            case ThemeFontValues.MinorEastAsia:
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MinorFont.EastAsianFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MinorFont.EastAsianFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MinorFont.EastAsianFont.Typeface.ToString();
            case ThemeFontValues.MajorEastAsia:
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont == null)
                  return null;
               if(themePart.Theme.ThemeElements.FontScheme.MajorFont.EastAsianFont == null)
                  return null;
               if(!themePart.Theme.ThemeElements.FontScheme.MajorFont.EastAsianFont.Typeface.HasValue)
                  return null;
               return themePart.Theme.ThemeElements.FontScheme.MajorFont.EastAsianFont.Typeface.ToString();
            default:
               return null;
         }
      }

      /// <summary>Gets a copy of a style</summary>
      public ResolvedStyle GetStyle(string Name)
      {
         // The as-cast yields null when nothing under Name is a ResolvedStyle. A hit returns what
         // CloneStyle gives, not the stored entry.
         ResolvedStyle resolvedStyle = this.styleDictionary[Name] as ResolvedStyle;
         if(resolvedStyle != null)
            return resolvedStyle.CloneStyle();

         return null;
      }

      /// <summary>Gets the numbering for a list at a given level</summary>
      public NumberingContext GetNumbering(int ID, int Level)
      {
         // ID is the numbering instance id used as the key in ProcessNumberingDefinitions. The
         // stored context is returned through WithLevel for the requested Level.
         NumberingContext numbering = this.listHandlerDictionary[ID] as NumberingContext;
         if(numbering != null)
            return numbering.WithLevel(Level);

         return null;
      }

      /// <summary>Gets a theme color value for a given theme color value.</summary>
      public ThemeColorValues MapThemeColor(ThemeColorValues Value)
      {
         int index;

         // Without a colour scheme mapping from the settings part, every theme colour passes
         // through unchanged.
         if(this.sectionProperties.GetColorPairs() == null)
            return Value;

         // Linear search where the first pair whose key matches wins; unmatched values are
         // returned as given.
         for(index = 0; index < this.sectionProperties.GetColorPairs().Count; ++index)
         {
            if(Value == this.sectionProperties.GetColorPairs()[index].First)
               return this.sectionProperties.GetColorPairs()[index].Second;
         }

         return Value;
      }

      /// <summary>Converts a WordprocessingDocument to a FlowDocument.</summary>
      /// <returns>The resulting FlowDocument</returns>
      private FlowDocument ConvertImpl()
      {
         // Order matters: settings and section properties first, then numbering and styles. Block
         // conversion looks these up through GetNumbering, GetStyle and MapThemeColor.
         ProcessPageSettings();
         ProcessNumberingDefinitions();
         ProcessStyles();

         // Process the main page size
         Size pageSize = this.pageSettings.GetPageSize();

         // When the section states a full size, it replaces the default, and the measurer viewport
         // is updated to match. Otherwise the measurer keeps the size from the constructor.
         PageSize sectionPageSize = this.sectionProperties.GetPageSize();
         if(sectionPageSize != null && sectionPageSize.Width != null && sectionPageSize.Width.HasValue
            && sectionPageSize.Height != null && sectionPageSize.Height.HasValue)
         {
            pageSize.Width = sectionPageSize.Width.Value / 20u * ColorHelper.GetPointFactor();
            pageSize.Height = sectionPageSize.Height.Value / 20u * ColorHelper.GetPointFactor();
            this.textMeasurer.SetViewport(pageSize);
         }

         // Create FlowDocument with Page Size
         FlowDocument FlowDocument = new FlowDocument();
         // Setting ColumnWidth equal to PageWidth keeps the FlowDocument to a single column.
         FlowDocument.ColumnWidth = FlowDocument.PageWidth = pageSize.Width;
         FlowDocument.PageHeight = pageSize.Height;
         FlowDocument.FlowDirection = this.pageSettings.GetFlowDirection();

         // Process blocks
         ProcessBlocks(FlowDocument);

         // Process main section
         ProcessPageSize(FlowDocument, pageSize);

         // Clears static converter defaults and the per-document dictionaries so the next Load
         // starts from empty state.
         ResetConverters();

         // Done!
         return FlowDocument;
      }

      /// <summary>Sets the page padding</summary>
      private void ProcessPageSize(FlowDocument FlowDocument, Size PageSize)
      {
         // Without section margins, padding is left untouched and tables only get their cell
         // content aligned.
         PageMargin pageMargin = this.sectionProperties.GetPageMargin();
         if(pageMargin != null)
         {
            // Thickness is a struct. The zero value is assigned first and replaced by the final
            // one at the end.
            Thickness padding = new Thickness(0);
            FlowDocument.PagePadding = padding;
            if(pageMargin.Left != null && pageMargin.Left.HasValue)
            {
               padding.Left = pageMargin.Left.Value / 20u * ColorHelper.GetPointFactor();
               // PageSize is a local copy, so narrowing it here only sets the width tables are
               // checked against. The document's PageWidth is not changed.
               PageSize.Width -= padding.Left;
            }
            if(pageMargin.Top != null && pageMargin.Top.HasValue)
               padding.Top = pageMargin.Top.Value / 20 * ColorHelper.GetPointFactor();

            if(pageMargin.Right != null && pageMargin.Right.HasValue)
            {
               padding.Right = pageMargin.Right.Value / 20u * ColorHelper.GetPointFactor();
               PageSize.Width -= padding.Right;
            }
            if(pageMargin.Bottom != null && pageMargin.Bottom.HasValue)
               padding.Bottom = pageMargin.Bottom.Value / 20 * ColorHelper.GetPointFactor();

            double widestTable = 0;
            if(this.GetTableConverter().GetTables().Count > 0)
            {
               // The measurer must be bound to this FlowDocument before table bounds can be read
               // from it.
               this.textMeasurer.SetDocument(FlowDocument);

               foreach(WpfTable table in this.GetTableConverter().GetTables())
               {
                  ListHelpers.Pair<Rect, Rect> dimensions = this.textMeasurer.GetElementBounds(null, table, false);
                  // A right-to-left table's far edge is the left side of the second bounds
                  // rectangle; a left-to-right table uses its right side.
                  double tableRight = table.FlowDirection != FlowDirection.LeftToRight ? dimensions.Second.Left : dimensions.Second.Right;

                  if(tableRight > widestTable)
                     widestTable = tableRight;

                  // Cell content is aligned for each collected table, after its bounds were taken.
                  TableConverter.AlignCellContent(table, this);
               }
            }

            // The shape registry's Zoom value competes with table edges as the widest content
            // width.
            if(this.GetShapetypeRegistry().Zoom > widestTable)
               widestTable = this.GetShapetypeRegistry().Zoom;

            // Content wider than the text area borrows from the margins. For example, with 500 of
            // width left and a widest 560 with both margins set, each side gives 30, so 72 becomes
            // 42. With one margin at zero, the other absorbs the whole overrun. A margin no larger
            // than its share is left as it is.
            if(widestTable > PageSize.Width)
            {
               double overRuns;

               if(padding.Left > 0 && padding.Right > 0)
                  overRuns = (widestTable - PageSize.Width) / 2;
               else
                  overRuns = widestTable - PageSize.Width;

               if(padding.Left > overRuns)
                  padding.Left -= overRuns;

               if(padding.Right > overRuns)
                  padding.Right -= overRuns;
            }

            FlowDocument.PagePadding = padding;
         }
         else
         {
            if(this.GetTableConverter().GetTables().Count > 0)
            {
               this.textMeasurer.SetDocument(FlowDocument);

               foreach(WpfTable table in this.GetTableConverter().GetTables())
               {
                  TableConverter.AlignCellContent(table, this);
               }
            }
         }
      }

      /// <summary>Processes styles</summary>
      private void ProcessStyles()
      {
         // Each style is resolved once here, so later lookups need not walk the style part again.
         StyleDefinitionsPart styleDefinitionsPart = this.document.MainDocumentPart.StyleDefinitionsPart;

         // Read styles from StyleDefinitionsPart and fill styleDictionary
         if(styleDefinitionsPart != null && styleDefinitionsPart.Styles != null)
         {
            foreach(OpenXmlElement element in styleDefinitionsPart.Styles)
            {
               // Document defaults set static fallback paragraph and run styles on the converters
               // rather than adding a dictionary entry.
               DocDefaults docDefaults = element as DocDefaults;
               if(docDefaults != null)
               {
                  ParagraphPropertiesDefault paragraphPropertiesDefault = docDefaults.ParagraphPropertiesDefault;
                  if(paragraphPropertiesDefault != null)
                  {
                     if(paragraphPropertiesDefault.ParagraphPropertiesBaseStyle != null)
                        ParagraphConverter.SetDefaultStyle(ParagraphConverter.BuildStyleFromParagraphBase(paragraphPropertiesDefault.ParagraphPropertiesBaseStyle, this));
                  }

                  RunPropertiesDefault runPropertiesDefault = docDefaults.RunPropertiesDefault;
                  if(runPropertiesDefault != null)
                  {
                     if(runPropertiesDefault.RunPropertiesBaseStyle != null)
                        RunConverter.SetCurrentStyle(RunConverter.CreateDefaultRunStyle(runPropertiesDefault.RunPropertiesBaseStyle, this));
                  }

                  continue;
               }

               WordStyle style = element as WordStyle;
               if(style != null)
               {
                  // A style flagged as default records its id as the fallback for its type:
                  // paragraph, table, numbering or character.
                  if(style.Default != null && style.Default.Value)
                  {
                     switch(style.Type.Value)
                     {
                        case StyleValues.Paragraph:
                           ParagraphConverter.SetDefaultStyleId(style.StyleId.Value);
                           break;
                        case StyleValues.Table:
                           TableConverter.SetCurrentStyleName(style.StyleId.Value);
                           break;
                        case StyleValues.Numbering:
                           ListBuilder.SetListParagraphStyleId(style.StyleId.Value);
                           break;
                        case StyleValues.Character:
                           RunConverter.SetCurrentStyleId(style.StyleId.Value);
                           break;
                     }
                  }

                  // Property groups are layered in a fixed order: table, conditional row, cell,
                  // paragraph, then run. Each merge builds on the result so far.
                  ResolvedStyle resolvedStyle = null;
                  if(style.StyleTableProperties != null)
                     resolvedStyle = TableConverter.BuildTableStyle(style.StyleTableProperties, this);

                  if(style.TableStyleConditionalFormattingTableRowProperties != null)
                     resolvedStyle = ResolvedStyle.MergeStyles(resolvedStyle,
                        TableRowConverter.BuildConditionalRowStyle(style.TableStyleConditionalFormattingTableRowProperties), this);

                  if(style.StyleTableCellProperties != null)
                     resolvedStyle = ResolvedStyle.MergeStyles(resolvedStyle,
                        TableCellConverter.BuildTableStyleCellStyle(style.StyleTableCellProperties, this), this);

                  if(style.StyleParagraphProperties != null)
                     resolvedStyle = ResolvedStyle.MergeStyles(resolvedStyle,
                        ParagraphConverter.BuildStyleFromStyleProperties(style.StyleParagraphProperties, this), this);

                  if(style.StyleRunProperties != null)
                     resolvedStyle = ResolvedStyle.MergeStyles(resolvedStyle,
                        RunConverter.CreateCharacterStyle(style.StyleRunProperties, this), this);

                  // A style with none of these property groups still gets an entry built from the
                  // raw style, so GetStyle can find it.
                  if(resolvedStyle == null)
                     resolvedStyle = new ResolvedStyle(style);

                  resolvedStyle.StyleId = style.StyleId.Value;
                  resolvedStyle.StyleType = style.Type.Value;

                  this.styleDictionary.Add(style.StyleId.Value, resolvedStyle);
               }
            }
         }
      }

      /// <summary>Processes Paragraphs and Tables.</summary>
      private void ProcessBlocks(FlowDocument FlowDocument)
      {
         // Carries the last converted paragraph into the next conversion. Any non-paragraph
         // element resets it, so paragraphs are only chained when adjacent.
         WpfParagraph previousParagraph = null;

         foreach(OpenXmlElement element in this.document.MainDocumentPart.Document.Body.Elements())
         {
            WordParagraph paragraph = element as WordParagraph;

            if(paragraph != null)
               previousParagraph = this.paragraphConverter.ConvertParagraph(paragraph, previousParagraph, FlowDocument.Blocks, null, null, this);
            else
            {
               previousParagraph = null;

               WordTable table = element as WordTable;
               if(table != null)
               {
                  // Converted tables are kept by the table converter; ProcessPageSize reads that
                  // list afterwards.
                  this.tableConverter.ConvertTable(table, FlowDocument.Blocks, null, this);
               }
            }
         }
      }

      /// <summary>Processes numbering definitions</summary>
      private void ProcessNumberingDefinitions()
      {
         NumberingDefinitionsPart numberingDefinitionsPart = this.document.MainDocumentPart.NumberingDefinitionsPart;

         // Read numbering instances from NumberingDefinitionsPart and fill listHandlerDictionary
         if(numberingDefinitionsPart != null && numberingDefinitionsPart.Numbering != null)
         {
            // The first pass collects numbering instances that name an abstract definition.
            // Instances with no abstract id are dropped here.
            List<ListHelpers.Pair<NumberingInstance, int>> ConcreteLists = new List<ListHelpers.Pair<NumberingInstance, int>>();

            foreach(OpenXmlElement element in numberingDefinitionsPart.Numbering.Elements())
            {
               NumberingInstance numberingInstance = element as NumberingInstance;

               if(numberingInstance != null)
               {
                  if(numberingInstance.AbstractNumId != null && numberingInstance.AbstractNumId.Val != null && numberingInstance.AbstractNumId.Val.HasValue)
                     ConcreteLists.Add(new ListHelpers.Pair<NumberingInstance, int>(numberingInstance, numberingInstance.AbstractNumId.Val.Value));
               }
            }

            // For each instance, a linear scan finds the first abstract definition with the same
            // id. For example, instance 3 naming abstract 0 is stored under key 3 with definition
            // 0. Instances with no matching definition get no entry.
            foreach(ListHelpers.Pair<NumberingInstance, int> concreteList in ConcreteLists)
            {
               foreach(OpenXmlElement element in numberingDefinitionsPart.Numbering.Elements())
               {
                  AbstractNum abstractNum = element as AbstractNum;

                  if(abstractNum != null)
                  {
                     if(abstractNum.AbstractNumberId != null && abstractNum.AbstractNumberId.Value == concreteList.Second)
                     {
                        this.listHandlerDictionary.Add(concreteList.First.NumberID.Value, new NumberingContext(concreteList.First, abstractNum));
                        break;
                     }
                  }
               }
            }
         }
      }

      /// <summary>Processes page settings</summary>
      private void ProcessPageSettings()
      {
         // Counts recognised settings so each loop can stop after two. Two of the same kind also
         // end the loop.
         int propertyCount = 0;

         // The page settings margin sets the space width first, and a document default tab stop
         // overrides it below.
         PaddedText.SetSpaceWidth(this.pageSettings.GetPageMargin());

         DocumentSettingsPart documentSettingPart = this.document.MainDocumentPart.DocumentSettingsPart;
         if(documentSettingPart != null && documentSettingPart.Settings != null)
         {
            foreach(OpenXmlElement element in documentSettingPart.Settings.Elements())
            {
               if(propertyCount == 2)
                  break;

               DefaultTabStop defaultTabStop = element as DefaultTabStop;

               if(defaultTabStop != null)
               {
                  if(defaultTabStop.Val != null && defaultTabStop.Val.HasValue)
                     PaddedText.SetSpaceWidth(defaultTabStop.Val.Value / 20d * ColorHelper.GetPointFactor());
                  ++propertyCount;
               }
               else
               {
                  ColorSchemeMapping colorSchemeMapping = element as ColorSchemeMapping;

                  if(colorSchemeMapping != null)
                  {
                     ProcessColorSchemeMapping(colorSchemeMapping);
                     ++propertyCount;
                  }
               }
            }
         }

         // Process the main page size
         {
            // Body-level section properties are normally the body's last child. Otherwise the
            // first direct SectionProperties child is used. With none at all, the section keeps
            // its defaults.
            SectionProperties mainSectionProperties = this.document.MainDocumentPart.Document.Body.LastChild as SectionProperties;

            if(mainSectionProperties == null)
            {
               foreach(OpenXmlElement element in this.document.MainDocumentPart.Document.Body.Elements())
               {
                  mainSectionProperties = element as SectionProperties;
                  if(mainSectionProperties != null)
                     break;
               }
            }

            if(mainSectionProperties == null)
               return;

            propertyCount = 0;

            // Stops once two of page size and page margin have been stored.
            foreach(OpenXmlElement element in mainSectionProperties.Elements())
            {
               if(propertyCount == 2)
                  break;

               PageSize pageSize = element as PageSize;
               if(pageSize != null)
               {
                  this.sectionProperties.SetPageSize(pageSize);
                  ++propertyCount;
               }
               else
               {
                  PageMargin pageMargin = element as PageMargin;

                  if(pageMargin != null)
                  {
                     this.sectionProperties.SetPageMargin(pageMargin);
                     ++propertyCount;
                  }
               }
            }
         }
      }

      /// <summary>Processes color scheme mappings</summary>
      private void ProcessColorSchemeMapping(ColorSchemeMapping ColorSchemeMapping)
      {
         List<ListHelpers.Pair<ThemeColorValues, ThemeColorValues>> colorMap = new List<ListHelpers.Pair<ThemeColorValues, ThemeColorValues>>();

         // Reads every declared public property of the mapping whose type is a colour scheme
         // index. The property name becomes the theme colour being mapped, and its value becomes
         // the target.
         PropertyInfo[] propertyInfos = ColorSchemeMapping.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

         foreach(PropertyInfo propertyInfo in propertyInfos)
         {
            if(propertyInfo.PropertyType == typeof(EnumValue<ColorSchemeIndexValues>))
            {
               EnumValue<ColorSchemeIndexValues> colorValue = propertyInfo.GetValue(ColorSchemeMapping, null) as EnumValue<ColorSchemeIndexValues>;

               if(colorValue != null)
               {
                  try
                  {
                     // Both names are parsed case-insensitively. For example, a Background1
                     // property holding Light1 yields the pair (Background1, Light1). Names that
                     // do not parse as ThemeColorValues throw and are skipped.
                     ThemeColorValues keyValue = (ThemeColorValues)Enum.Parse(typeof(ThemeColorValues), propertyInfo.Name, true);
                     ThemeColorValues mapTo = (ThemeColorValues)Enum.Parse(typeof(ThemeColorValues), colorValue.Value.ToString(), true);
                     colorMap.Add(new ListHelpers.Pair<ThemeColorValues, ThemeColorValues>(keyValue, mapTo));
                  }
                  catch(ArgumentException)
                  {
                  }
                  catch(OverflowException)
                  {
                  }
               }
            }
         }

         // The pairs are stored only if at least one parsed, so MapThemeColor otherwise sees no
         // map.
         if(colorMap.Count != 0)
            this.sectionProperties.SetColorPairs(colorMap);
      }

      /// <summary>Resets the state of the converters after a conversion</summary>
      private void ResetConverters()
      {
         // RunConverter and ParagraphConverter hold static state set while reading styles. It is
         // reset here along with the per-instance converters and dictionaries.
         RunConverter.ResetState();
         ParagraphConverter.ResetDefaults();
         this.listBuilder.Reset();
         this.tableConverter.ResetState();
         this.textMeasurer.Clear();
         this.sectionProperties.Reset();
         this.styleDictionary.Clear();
         this.listHandlerDictionary.Clear();
      }
   }
}
