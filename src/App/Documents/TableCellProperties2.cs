/*
 * Holds optional table cell formatting (capitals, hidden text, vertical alignment and row height),
 * where null means unset, and merges two such sets into a new object so that set values fill in
 * unset ones.
 */
using System.Diagnostics.CodeAnalysis;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.Documents
{
   internal sealed class TableCellProperties2
   {
      #region Fields

      /// <summary>
      /// Each field uses null for "not specified", and MergeProperties relies on that to fall back
      /// to the other side.
      /// </summary>
      private bool? capitals;

      //-----------------------------------------------------------------------------------------------------------

      private bool? hidden;

      //-----------------------------------------------------------------------------------------------------------

      private EnumValue<TableVerticalAlignmentValues> verticalAlignment;

      //-----------------------------------------------------------------------------------------------------------

      private double? rowHeight;
      #endregion

      #region Properties
      public bool? GetFontCapitals()
      {
         return this.capitals;
      }

      public void SetFontCapitals(bool? value)
      {
         this.capitals = value;
      }

      public bool? GetFontHidden()
      {
         return this.hidden;
      }

      public void SetFontHidden(bool? value)
      {
         this.hidden = value;
      }

      public double? GetRowHeight()
      {
         return rowHeight;
      }

      public void SetRowHeight(double? value)
      {
         rowHeight = value;
      }

      public EnumValue<TableVerticalAlignmentValues> GetVerticalAlignment()
      {
         return verticalAlignment;
      }

      public void SetVerticalAlignment(EnumValue<TableVerticalAlignmentValues> value)
      {
         verticalAlignment = value;
      }
      #endregion

      #region Methods

      /// <summary>
      /// Builds a new object and leaves both inputs unchanged. Both arguments must be non-null,
      /// since each is dereferenced.
      /// </summary>
      public static TableCellProperties2 MergeProperties(TableCellProperties2 first, TableCellProperties2 second)
      {
         var merged = new TableCellProperties2();

         // When both sides set the flag, second's value is taken, e.g. true with true gives true
         // and true with false gives false. When only one side sets it, that value is used.
         if (second.GetFontCapitals().HasValue && first.GetFontCapitals().HasValue)
         {
            merged.SetFontCapitals(second.GetFontCapitals());
         }
         else
         {
            merged.SetFontCapitals(second.GetFontCapitals() ?? first.GetFontCapitals());
         }

         if (second.GetFontHidden().HasValue && first.GetFontHidden().HasValue)
         {
            merged.SetFontHidden(second.GetFontHidden());
         }
         else
         {
            merged.SetFontHidden(second.GetFontHidden() ?? first.GetFontHidden());
         }

         // The row height comes from second, and from first when second has none.
         merged.SetRowHeight(second.GetRowHeight() ?? first.GetRowHeight());
         // Vertical alignment reverses the precedence of the other fields: first wins, and second
         // is used only when first has none, so first Top with second Bottom gives Top.
         merged.SetVerticalAlignment(first.GetVerticalAlignment() ?? second.GetVerticalAlignment());

         return merged;
      }
      #endregion
   }
}
