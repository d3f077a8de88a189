using System.Diagnostics.CodeAnalysis;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.Documents
{
   /// <summary>
   /// Table cell formatting in which a null member means the value is not set.
   /// </summary>
   internal sealed class TableCellProperties2
   {
      #region Fields

      private bool? noWrap;

      //-----------------------------------------------------------------------------------------------------------

      private bool? hidden;

      //-----------------------------------------------------------------------------------------------------------

      private EnumValue<TableVerticalAlignmentValues> verticalAlignment;

      //-----------------------------------------------------------------------------------------------------------

      private double? width;
      #endregion

      #region Properties
      public bool? NoWrap()
      {
         return this.noWrap;
      }

      public void SetNoWrap(bool? value)
      {
         this.noWrap = value;
      }

      public bool? Hidden()
      {
         return this.hidden;
      }

      public void SetHidden(bool? value)
      {
         this.hidden = value;
      }

      public double? Width()
      {
         return width;
      }

      public void SetWidth(double? value)
      {
         width = value;
      }

      public EnumValue<TableVerticalAlignmentValues> VerticalAlignment()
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
      /// Combines two property sets; second takes precedence except for vertical alignment, where
      /// first wins.
      /// </summary>
      public static TableCellProperties2 MergeProperties(TableCellProperties2 first, TableCellProperties2 second)
      {
         var merged = new TableCellProperties2();

         // When both sides set the flag, equal values give the opposite of first and differing
         // values give second, e.g. true with true gives false, and false with true gives true.
         // When only one side sets it, that value is used.
         if (second.NoWrap().HasValue && first.NoWrap().HasValue)
         {
            merged.SetNoWrap(second.NoWrap().Value == first.NoWrap().Value ? !first.NoWrap().Value : second.NoWrap());
         }
         else
         {
            merged.SetNoWrap(second.NoWrap() ?? first.NoWrap());
         }

         if (second.Hidden().HasValue && first.Hidden().HasValue)
         {
            merged.SetHidden(second.Hidden().Value == first.Hidden().Value ? !first.Hidden().Value : second.Hidden());
         }
         else
         {
            merged.SetHidden(second.Hidden() ?? first.Hidden());
         }

         // Width comes only from second, so it is null whenever second has no width, even if first
         // has one.
         merged.SetWidth(second.Width());
         // EnumValue is a reference type, so ?? falls back to second only when first has no
         // alignment object.
         merged.SetVerticalAlignment(first.VerticalAlignment() ?? second.VerticalAlignment());

         return merged;
      }
      #endregion
   }
}
