#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using App.Documents;
using App.FlowLists;
using App.PictureConversion;
using DocumentBorders;
using DocumentBorders2;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;
using Style = System.Windows.Style;
using Table = System.Windows.Documents.Table;
using TableCell = System.Windows.Documents.TableCell;

namespace App.Shapes
{
	// The ResolvedStyle is a combined form of what Word does for its Styles and for its direct formatting.
	//
	// It merges a Word Style, the BasedOn Styles and the directly applied Formatting (document.xml) to a WPF Style that defines
	// the appearance of the components (Paragraph, Table, Run...) that the Style and the direct formattings are applied to.

	/// <summary>
	/// The Framework style will contain a merged version of the Word Style, its BasedOn ones (all merged too) and
	/// the document direct formatting.
	/// </summary>
	internal sealed class ResolvedStyle : Style, ICloneable
	{

		#region Variables

		/// <summary>
		/// This style is the BasedOn
		/// </summary>
		private ResolvedStyle m_FrameworkBasedOn;

		/// <summary>
		/// Receives the setters moved out of this style; it is merged beneath this style by ResolveBasedOn.
		/// </summary>
		private ResolvedStyle m_FrameworkStyle;

		/// <summary>
		/// The original Word style.
		/// </summary>
		private OpenXmlCompositeElement m_WordStyle;

		/// <summary>
		/// The kind of Word style (Paragraph, Character, Table...).
		/// </summary>
		private StyleValues m_styleType = StyleValues.Character;

		/// <summary>
		/// The Font of the Style is given by a RunFonts element.
		/// </summary>
		private RunFonts m_theFont;

		/// <summary>
		/// Spacing between lines is given by SpacingBetweenLines object.
		/// </summary>
		private SpacingBetweenLines m_theSpacingBetweenLines;

		/// <summary>
		/// Whether the style is linked.
		/// </summary>
		private bool m_isLinked = false;

		/// <summary>
		/// The Table Borders defined by the Style.
		/// </summary>
		private BorderStateSet m_tableBorders;

		/// <summary>
		/// The Cell Borders defined by the Style.
		/// </summary>
		private BorderSet m_tableCellBorders;

		/// <summary>
		/// The conditional formatting flags of the Style.
		/// </summary>
		private ConditionalFormatFlags m_conditionalFormat;

		/// <summary>
		/// The Paragraph Borders defined by the Style.
		/// </summary>
		private ParagraphBorderLayer m_paragraphBorders;

		/// <summary>
		/// The Numbering resolved from the NumberingProperties on paragraph.
		/// </summary>
		private NumberingContext m_numberingProperties;

		/// <summary>
		/// The identifier of the Style.
		/// </summary>
		private string m_styleId;

		/// <summary>
		/// The table cell properties of the Style.
		/// </summary>
		private TableCellProperties2 m_cellProperties;

		/// <summary>
		/// Setters applied on top of the regular Setters.
		/// </summary>
		private SetterBaseCollection m_extraSetters;

		/// <summary>
		/// Setters that are moved out of the Setters when the style is detached.
		/// </summary>
		private SetterBaseCollection m_setersRemoved;

		/// <summary>
		/// Setters that are moved out of the extra Setters when the style is detached.
		/// </summary>
		private SetterBaseCollection m_setersMoved;
		#endregion Variables

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ResolvedStyle class with a BasedOn Style.
		/// </summary>
		/// <param name="basedOn">The BasedOn style </param>
		public ResolvedStyle(Style basedOn)
			: base(typeof(FrameworkContentElement), basedOn)
		{
			// The given style becomes the BasedOn, so its setters apply beneath this instance's;
			// they are not copied into this instance.
			m_cellProperties = new TableCellProperties2();
			m_setersRemoved = new SetterBaseCollection();
			m_setersMoved = new SetterBaseCollection();
			m_extraSetters = new SetterBaseCollection();
		}

		/// <summary>
		/// Initializes a new instance of the ResolvedStyle class with a Word Style (OpenXmlCompositeElement).
		/// </summary>
		/// <param name="wordStyle">The word style object.</param>
		public ResolvedStyle(OpenXmlCompositeElement wordStyle)
			: base(typeof(FrameworkContentElement))
		{
			this.m_WordStyle = wordStyle;
			m_cellProperties = new TableCellProperties2();
			m_setersRemoved = new SetterBaseCollection();
			m_setersMoved = new SetterBaseCollection();
			m_extraSetters = new SetterBaseCollection();
		}
		#endregion Constructors

		#region Accessors

		/// <summary>
		/// The ParentStyle property defines a parent ResolvedStyle that this ResolvedStyle derives from.
		/// </summary>
		public ResolvedStyle ParentStyle
		{
			get { return m_FrameworkBasedOn; }
			set { m_FrameworkBasedOn = value; }
		}

		/// <summary>
		/// Gets or sets the WordStyle with which the ResolvedStyle is based on.
		/// </summary>
		public OpenXmlCompositeElement WordStyle
		{
			get { return m_WordStyle; }
			set { m_WordStyle = value; }
		}

		/// <summary>
		/// Gets or sets the kind of Word style.
		/// </summary>
		public StyleValues StyleType
		{
			get { return this.m_styleType; }
			set { this.m_styleType = value; }
		}

		/// <summary>
		/// Gets or sets the value for theFont.
		/// </summary>
		public RunFonts Fonts
		{
			get { return this.m_theFont; }
			set { this.m_theFont = value; }
		}

		/// <summary>
		/// Gets or sets the value for theSpacingBetweenLines.
		/// </summary>
		public SpacingBetweenLines Spacing
		{
			get { return this.m_theSpacingBetweenLines; }
			set { this.m_theSpacingBetweenLines = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the style is linked.
		/// </summary>
		public bool IsLinked
		{
			get { return this.m_isLinked; }
			set { this.m_isLinked = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the style defines spacing overrides.
		/// </summary>
		public bool HasSpacingOverrides
		{
			get { return ParagraphSpacing.HasSpacingOverrides(this); }
		}

		/// <summary>
		/// Gets a value indicating whether the style defines spacing after.
		/// </summary>
		public bool HasAfterSpacing
		{
			get { return ParagraphSpacing.HasAfterSpacing(this); }
		}

		/// <summary>
		/// Gets or sets the Table Borders defined by the Style.
		/// </summary>
		public BorderStateSet TableBorders
		{
			get { return this.m_tableBorders; }
			set { this.m_tableBorders = value; }
		}

		/// <summary>
		/// Gets or sets the Cell Borders defined by the Style.
		/// </summary>
		public BorderSet CellBorders
		{
			get { return this.m_tableCellBorders; }
			set { this.m_tableCellBorders = value; }
		}

		/// <summary>
		/// Gets or sets the conditional formatting flags.
		/// </summary>
		public ConditionalFormatFlags ConditionalFormat
		{
			get { return this.m_conditionalFormat; }
			set { this.m_conditionalFormat = value; }
		}

		/// <summary>
		/// Gets or sets the Paragraph Borders defined by the Style.
		/// </summary>
		public ParagraphBorderLayer ParagraphBorders
		{
			get { return this.m_paragraphBorders; }
			set { this.m_paragraphBorders = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the style has a Top border
		/// </summary>
		public bool HasTopBorder
		{
			get
			{
				// Find that TopBorder and true or false.
				if (this.m_paragraphBorders != null)
					return this.m_paragraphBorders.GetBorders().TopBorder != null;
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the style has a Bottom border
		/// </summary>
		public bool HasBottomBorder
		{
			get
			{
				// Find that BorderBottom and true or false.
				if (this.m_paragraphBorders != null)
					return this.m_paragraphBorders.GetBorders().BottomBorder != null;
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the Numbering.
		/// </summary>
		public NumberingContext Numbering
		{
			get { return this.m_numberingProperties; }
			set { this.m_numberingProperties = value; }
		}

		/// <summary>
		/// Gets or sets the identifier of the Style.
		/// </summary>
		public string StyleId
		{
			get { return this.m_styleId; }
			set { this.m_styleId = value; }
		}

		/// <summary>
		/// Gets the table cell properties of the Style.
		/// </summary>
		public TableCellProperties2 CellProperties
		{
			get { return this.m_cellProperties; }
			private set { this.m_cellProperties = value; }
		}

		/// <summary>
		/// Setters applied on top of the regular Setters by ApplyExtraSetters.
		/// </summary>
		public SetterBaseCollection ExtraSetters
		{
			get { return this.m_extraSetters; }
		}
		#endregion Accessors

		#region Create ResolvedStyle

		/// <summary>
		/// Generates a ResolvedStyle based on a number of sources.
		/// </summary>
		/// <param name="wordStyle">The Word Style (from document.xml).</param>
		/// <param name="wordOtherStyle">The Merge Style.</param>
		/// <param name="context">The document context.</param>
		/// <returns>The Framework style</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Maintainability",
			"CA1502:AvoidExcessiveComplexity",
			Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
		public static ResolvedStyle MergeStyles(Style wordStyle, Style wordOtherStyle, DocxDocumentLoader context)
		{
			ResolvedStyle style1 = wordStyle as ResolvedStyle;
			ResolvedStyle style2 = wordOtherStyle as ResolvedStyle;

			// When one side is null the other is returned as is, or wrapped when it is not a
			// ResolvedStyle. If both are null, the result is an empty style.
			if (null == wordStyle)
			{
				if (null == style2)
					return new ResolvedStyle(wordOtherStyle);
				return style2;
			}

			if (null == wordOtherStyle)
			{
				if (null == style1)
					return new ResolvedStyle(wordStyle);
				return style1;
			}

			//BasedOn--------------
			Style wordStyleBasedOn = wordStyle.BasedOn;

			if (null != wordStyleBasedOn)
			{
				if (null != style1)
				{
					// The id and kind are taken from the base only when this style has none, and
					// must be read before BasedOn is cleared below.
					if (null == style1.StyleId)
					{
						var basedOn = wordStyle.BasedOn as ResolvedStyle;
						if (basedOn != null)
						{
							style1.StyleId = basedOn.StyleId;
							style1.StyleType = basedOn.StyleType;
						}
					}
				}

				// BasedOn is cleared before the recursive call so the recursion ends and the
				// result carries no BasedOn chain. The base is passed first, so it is merged
				// beneath and this style's own setters win.
				wordStyle.BasedOn = null;
				wordStyle = style1 = ResolvedStyle.MergeStyles(wordStyleBasedOn, wordStyle, context);
			}

			Style wordOtherBasedOn = wordOtherStyle.BasedOn;

			if (null != wordOtherBasedOn)
			{
				if (null != style2)
				{
					if (null == style2.StyleId)
					{
						var basedOn = wordOtherStyle.BasedOn as ResolvedStyle;
						if (basedOn != null)
						{
							style2.StyleId = basedOn.StyleId;
							style2.StyleType = basedOn.StyleType;
						}
					}
				}

				// Same as for wordStyle: the chain is flattened first, with the base beneath and
				// the derived style on top.
				wordOtherStyle.BasedOn = null;
				wordOtherStyle = style2 = ResolvedStyle.MergeStyles(wordOtherBasedOn, wordOtherStyle, context);
			}

			// The merged style keeps the Word element of the upper style (wordOtherStyle).
			// wordStyle lies beneath and its setters lose on conflict.
			ResolvedStyle style = new ResolvedStyle(null != style2 ? style2.WordStyle : null);

			if (null != style2)
			{
				// A plain lower style (style1 null) adds nothing to these.
				style.StyleId = style2.StyleId ?? style1?.StyleId;
				style.CellProperties = style1 == null ? style2.CellProperties : TableCellProperties2.MergeProperties(style1.CellProperties, style2.CellProperties);
				style.StyleType = style2.StyleType;
				style.IsLinked = style1?.IsLinked == true || style2.IsLinked;
				style.ConditionalFormat = style2.ConditionalFormat;
				style.Numbering = NumberingContext.SelectPreferred(style1?.Numbering, style2.Numbering);
			}

			// First pass: each lower setter is matched against the upper ones by property name and
			// target type. A match is resolved in favour of the upper setter or merged; an
			// unmatched lower setter is kept.
			foreach (ElementSetter setter1 in wordStyle.Setters)
			{
				bool notFoundInWordOtherStyle = false;

				foreach (ElementSetter setter2 in wordOtherStyle.Setters)
				{
					if (setter1.Property.Name == setter2.Property.Name && setter1.TargetType == setter2.TargetType)
					{
						//that one does not merge, so just take the normal setter2

						if (setter2.TargetType != typeof(FrameworkContentElement))
						{
							// Setters that target Table, TableCell or other specific types are not
							// merged. The upper one is taken, together with its font, spacing or
							// border data; cell borders are combined with the lower style's.
							style.Setters.Add(setter2);

							if (null != style2)
								style.RemoveIfClassExists(setter2, style2, style1);

							notFoundInWordOtherStyle = true;
							break;
						}

						if (setter1.Property.Name == TextElement.FontFamilyProperty.Name)
						{
							// Font families are combined by the resolver. The upper setter is used
							// only when that merge reports failure.
							if (!FontFamilyResolver.MergeFontFamilies(wordStyle, wordOtherStyle, style, context))
								style.Setters.Add(setter2);
						}
						else if (setter1.Property.Name == Block.MarginProperty.Name)
						{
							// Margins are merged from the spacing data. The upper setter is used
							// only when that merge fails.
							if (!ParagraphSpacing.TryMergeSpacing(wordStyle, wordOtherStyle, style))
								style.Setters.Add(setter2);
						}
						else if (!setter2.IsToggle || setter2.IsFinal || setter2.IsInverse != setter1.IsInverse)
						{
							style.Setters.Add(setter2);
						}
						else
						{
							// A toggle setter that is not final, with the same inverse state as the
							// lower one, is parked rather than added. DetachSetters later moves it into
							// m_FrameworkStyle.
							style.m_setersRemoved.Add(setter2);
						}
						notFoundInWordOtherStyle = true;
						break;
					}
				}

				//if we did not find it, simply use the outermost one.
				if (!notFoundInWordOtherStyle)
				{
					style.Setters.Add(setter1);

					if (null != style1)
						style.RemoveIfClassExists(setter1, style1);
				}
			}

			//Now we add the Setters of the Style on which the Merge was referencing (if they are not already referenced. But in that
			//case, they would not have been added).
			foreach (ElementSetter setter2 in wordOtherStyle.Setters)
			{
				bool notFoundInWordStyle = false;

				foreach (ElementSetter setter1 in wordStyle.Setters)
				{
					if (setter2.Property.Name == setter1.Property.Name && setter2.TargetType == setter1.TargetType)
					{
						notFoundInWordStyle = true;
						break;
					}
				}

				if (!notFoundInWordStyle)
				{
					style.Setters.Add(setter2);

					if (null != style2)
						style.RemoveIfClassExists(setter2, style2);
				}
			}

			// Extra setters are merged only when both sides are ResolvedStyle. They are matched by
			// property name alone, not by target type.
			if ((null != style1) && (null != style2))
			{
				if (style1.ExtraSetters.Count != 0 || style2.ExtraSetters.Count != 0)
				{
					foreach (ElementSetter setter1 in style1.ExtraSetters)
					{
						bool notFoundInStyle2 = false;

						foreach (ElementSetter setter2 in style2.ExtraSetters)
						{
							if (setter1.Property.Name == setter2.Property.Name)
							{
								if (!setter2.IsToggle || setter2.IsFinal || setter2.IsInverse != setter1.IsInverse)
								{
									style.ExtraSetters.Add(setter2);
								}
								else
								{
									// Parked like m_setersRemoved; DetachSetters moves these into
									// the extra setters of m_FrameworkStyle.
									style.m_setersMoved.Add(setter2);
								}
								notFoundInStyle2 = true;

								break;
							}
						}

						if (!notFoundInStyle2)
							style.ExtraSetters.Add(setter1);
					}

					//now add what is not already!
					foreach (ElementSetter setter2 in style2.ExtraSetters)
					{
						bool notFoundInWordStyle = false;

						foreach (ElementSetter setter1 in style1.ExtraSetters)
						{
							if (setter2.Property.Name == setter1.Property.Name)
							{
								notFoundInWordStyle = true;
								break;
							}
						}

						if (!notFoundInWordStyle)
						{
							style.ExtraSetters.Add(setter2);
						}
					}
				}
			}
			return style;
		}

		#endregion Create ResolvedStyle

		/// <summary>
		/// Clones the ResolvedStyle as a copy; table and cell borders are copied.
		/// </summary>
		/// <returns>The cloned ResolvedStyle.</returns>
		public ResolvedStyle CloneStyle()
		{
			ResolvedStyle clonedStyle = new ResolvedStyle(this.WordStyle);

			clonedStyle.ParentStyle = this.ParentStyle;
			clonedStyle.BasedOn = this.BasedOn;
			clonedStyle.m_FrameworkStyle = this.m_FrameworkStyle;
			clonedStyle.StyleType = StyleType;
			clonedStyle.Fonts = Fonts;
			clonedStyle.Spacing = Spacing;
			// Borders are copied for the same reason. Paragraph borders, numbering and cell
			// properties stay shared with the source.
			clonedStyle.m_tableBorders = this.m_tableBorders != null ? this.m_tableBorders.Copy() : null;
			clonedStyle.m_tableCellBorders = this.m_tableCellBorders != null ? this.m_tableCellBorders.Copy() : null;
			clonedStyle.ConditionalFormat = ConditionalFormat;
			clonedStyle.ParagraphBorders = ParagraphBorders;
			clonedStyle.IsLinked = IsLinked;
			clonedStyle.Numbering = Numbering;
			clonedStyle.StyleId = StyleId;
			clonedStyle.CellProperties = CellProperties;
			foreach (ElementSetter setter in this.Setters)
			{
				// Setters for Table are copied so changes to the clone's table setters do not
				// reach this style. All other setters are shared.
				clonedStyle.Setters.Add(setter.TargetType == typeof(Table) ? setter.Copy() : setter);
			}

			if (this.ExtraSetters.Count != 0)
			{
				foreach (ElementSetter trigger in this.ExtraSetters)
				{
					clonedStyle.ExtraSetters.Add(trigger);
				}
			}

			if (this.m_setersRemoved.Count != 0)
			{
				foreach (ElementSetter setter in this.m_setersRemoved)
				{
					clonedStyle.m_setersRemoved.Add(setter);
				}
			}

			if (this.m_setersMoved.Count != 0)
			{
				foreach (ElementSetter setter in this.m_setersMoved)
				{
					clonedStyle.m_setersMoved.Add(setter);
				}
			}

			return clonedStyle;
		}

		#region ICloneable Members

		/// <summary>
		/// Clone the ResolvedStyle.
		/// </summary>
		/// <returns>The clone</returns>
		object ICloneable.Clone()
		{
			return this.CloneStyle();
		}

		/// <summary>
		/// Removes the inverse setters from this instance and, when a target is given, moves the matching
		/// setters of the target (and its parents) to the target's own style that is merged beneath it.
		/// </summary>
		/// <param name="removed">The ResolvedStyle that receives the removed setters.</param>
		public void DetachSetters(ResolvedStyle removed)
		{
			// Only inverse setters are detached; the rest stay in this style.
			for (int i = 0; i < this.Setters.Count; i++)
			{
				ElementSetter setter = this.Setters[i] as ElementSetter;

				if (setter.IsInverse)
				{
					if (null != removed)
					{
						removed.ChangeSetter(setter, false);
					}

					// Decrementing i keeps the loop on the element that moved into the removed
					// slot.
					Setters.RemoveAt(i--);
				}
			}

			if (this.ExtraSetters.Count != 0)
			{
				for (int i = 0; i < this.ExtraSetters.Count; i++)
				{
					ElementSetter setter = this.ExtraSetters[i] as ElementSetter;

					if (setter.IsInverse)
					{
						if (null != removed)
						{
							removed.ChangeSetter(setter, true);
						}

						ExtraSetters.RemoveAt(i--);
					}
				}
			}

			if (null != removed)
			{
				//the extra setters that were kept aside are moved too
				if (m_setersMoved.Count != 0)
				{
					foreach (ElementSetter setter in m_setersMoved)
					{
						removed.ChangeSetter(setter, true);
					}

					// Cleared after moving so a second call does not move the same setters again.
					m_setersMoved.Clear();
				}

				//the setters that were kept aside are moved too
				if (this.m_setersRemoved.Count != 0)
				{
					foreach (ElementSetter setter in m_setersRemoved)
					{
						removed.ChangeSetter(setter, false);
					}

					m_setersRemoved.Clear();
				}
			}
		}

		/// <summary>
		/// Merges the style that received the moved setters beneath this one.
		/// </summary>
		/// <param name="context">The document context.</param>
		/// <returns>The merged style, or this instance if nothing was moved.</returns>
		public ResolvedStyle ResolveBasedOn(DocxDocumentLoader context)
		{
			// m_FrameworkStyle is passed as the lower style, so setters still in this style
			// override the ones moved out.
			return null != this.m_FrameworkStyle ? ResolvedStyle.MergeStyles(this.m_FrameworkStyle, this, context) : this;
		}

		#endregion ICloneable Members

		#region Remove Setters

		/// <summary>
		/// Removes the setter with the same property and target type from this style and its parents.
		/// </summary>
		/// <param name="setter">The setter to remove.</param>
		/// <param name="trigger">Whether to remove from the extra setters rather than the setters.</param>
		public void RemoveSetter(ElementSetter setter, bool trigger)
		{
			if (null == setter)
				return;

			SetterBaseCollection setters = trigger ? this.ExtraSetters : this.Setters;

			if (setters.Count > 0)
			{
				foreach (ElementSetter styleSetter in setters)
				{
					if (setter.Property.Name == styleSetter.Property.Name && setter.TargetType == styleSetter.TargetType)
					{
						// The loop breaks right after Remove, because continuing a foreach over a
						// modified collection throws. Only the first match is removed.
						setters.Remove(styleSetter);
						break;
					}
				}
			}

			// Removal continues up the parent chain, so every level loses the matching setter.
			if (null != this.ParentStyle)
			{
				this.ParentStyle.RemoveSetter(setter, trigger);
			}
		}

		#endregion Remove Setters

		/// <summary>
		/// Returns the style (a clone if asked) without the Setters that target the selected Element type.
		/// </summary>
		/// <typeparam name="XmlElementType">The element type whose Setters are removed.</typeparam>
		/// <param name="clone">Whether to work on a clone of this style.</param>
		/// <returns>The style without the Setters for the selected Element</returns>
		public ResolvedStyle FindAncestorOfType<XmlElementType>(bool clone) where XmlElementType : FrameworkContentElement
		{
			ResolvedStyle style;

			if (false == clone)
			{
				style = this;
			}
			else
			{
				style = this.CloneStyle();
			}

			int index = 0;
			Type elementType = typeof(XmlElementType);
			while (index < style.Setters.Count)
			{
				ElementSetter setter = style.Setters[index] as ElementSetter;

				if (setter.TargetType == elementType)
				{
					// The decrement cancels the increment below, so the next element is checked at
					// the same index.
					style.Setters.RemoveAt(index--);
				}

				index++;
			}

			return style;
		}

		/// <summary>
		/// Returns the first Setter for the property that targets FrameworkContentElement.
		/// </summary>
		/// <param name="property">Dependency property to match in the Setter.Property.</param>
		/// <returns>The setter if there is one or null.</returns>
		public ElementSetter FindSetter(DependencyProperty property)
		{
			return this.FindSetter<FrameworkContentElement>(property);
		}

		/// <summary>
		/// Finds the Setter for the property in the Styles of the inlines and adds a copy of it to this style.
		/// </summary>
		/// <typeparam name="XmlElementType">It must be of a FrameworkContentElement</typeparam>
		/// <param name="inlines">The collection of inline object (Runs, Breaks...).</param>
		/// <param name="property">The dependency property to be selecing the Setter to apply.</param>
		/// <returns>Whether a Setter was found and added.</returns>
		public bool InheritSetterToInlines<XmlElementType>(
			InlineCollection inlines,
			DependencyProperty property)
			where XmlElementType : FrameworkContentElement
		{
			ResolvedStyle style = null;
			ElementSetter setter = null;

			foreach (Inline inline in inlines)
			{
				style = inline.Style as ResolvedStyle;
				if (null != style)
				{
					setter = style.FindSetter<XmlElementType>(property);
					if (null != setter)
					{
						// The first inline that has the setter wins. A copy is added, so this
						// style does not share the setter object with the inline's style.
						this.Setters.Add(setter.Copy());

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Return the Setter that matches the element and bcontains the Property.
		/// </summary>
		/// <typeparam name="XmlElementType">The type of the element that the Setter applies to.</typeparam>
		/// <param name="property">The property of the Setter.</param>
		/// <returns>The setter if there is one or null.</returns>
		public ElementSetter FindSetter<XmlElementType>(DependencyProperty property)
			where XmlElementType : FrameworkContentElement
		{
			Type tElement = typeof(XmlElementType);
			foreach (ElementSetter setterOffice in this.Setters)
			{
				if (setterOffice.Property.Name == property.Name && setterOffice.TargetType == tElement)
				{
					return setterOffice;
				}
			}

			return null;
		}

		/// <summary>
		/// Applies the extra Setters on the Setters of this style, then clears them.
		/// </summary>
		public void ApplyExtraSetters()
		{
			if (this.m_extraSetters.Count == 0)
				return;

			// If in that trigger there is the property of a Setter in the main style, then we change its value now.
			//otherwise we add it.
			foreach (ElementSetter trigger in this.m_extraSetters)
			{
				bool found = false;
				int index;

				for (index = 0; index < this.Setters.Count; index++)
				{
					var setter = this.Setters[index] as ElementSetter;
					// Matching here is by property name only; target type is ignored. A final
					// setter is left unchanged but still counts as found, so the trigger is not
					// added for it.
					if (setter.Property.Name == trigger.Property.Name)
					{
						if (false == setter.IsFinal)
						{
							// A sealed Setter throws if its Value is set, so it is replaced in
							// place with a new one.
							if (setter.IsSealed)
							{
								//a sealed Setter cannot be changed, so it is remade with the new value.
								this.Setters[index] = ElementSetter.Create(setter.Property, trigger.Value);
							}
							else
							{
								setter.Value = trigger.Value;
							}
						}

						found = true;
						break;
					}
				}

				if (!found)
				{
					Setters.Add(trigger);
				}
			}

			//Then clear the trigger list.
			this.ExtraSetters.Clear();
		}

		/// <summary>
		/// Applies the run fonts to this style.
		/// </summary>
		/// <param name="font">The run fonts.</param>
		/// <param name="context">Document Context to find resources</param>
		/// <returns>Whether the font family was applied.</returns>
		public bool ApplyRunFonts(RunFonts font, DocxDocumentLoader context)
		{
			return FontFamilyResolver.TryApplyFontFamily(font, this, context);
		}

		/// <summary>
		/// Set SpacingBetweenLines.
		/// </summary>
		/// <param name="band">The SpacingBetweenLines object</param>
		public void ApplySpacing(SpacingBetweenLines band)
		{
			ParagraphSpacing.ApplyParagraphSpacing(band, this);
		}

		/// <summary>
		/// Remap a Brush from a Color.
		/// </summary>
		/// <param name="color">The Word color.</param>
		/// <param name="context">The document context.</param>
		/// <returns>New brush</returns>
		public Brush ResolveColor(Color color, DocxDocumentLoader context)
		{
			return WordStyleConverter.CreateFontColorBrush(color, this, context);
		}

		/// <summary>
		/// Set Shading in this ResolvedStyle.
		/// </summary>
		/// <param name="shading">The shading to be converted to a Background Brush.</param>
		/// <param name="context">The document context.</param>
		public void ApplyShading(Shading shading, DocxDocumentLoader context)
		{
			WordStyleConverter.ApplyShading(shading, this, context);
		}

		/// <summary>
		/// Sets Highlight in this ResolvedStyle.
		/// </summary>
		/// <param name="light">The highlight (simple colors in Word) documented Highlight.</param>
		public void ApplyHighlight(Highlight light)
		{
			WordStyleConverter.ApplyHighlight(light, this);
		}

		/// <summary>
		/// Sets table Borders for an entire table.
		/// </summary>
		/// <param name="borders">The value from WordProcessing.TableBorders. It contains BorderType</param>
		/// <param name="fd">The reading order of the text.</param>
		/// <param name="context">The document context.</param>
		public void ApplyTableBorders(TableBorders borders, FlowDirection fd, DocxDocumentLoader context)
		{
			BorderStateSet.ApplyTableBorders(borders, this, fd, context);
		}

		/// <summary>
		/// Sets Cell Borders for an entire Cell.
		/// </summary>
		/// <param name="borders">The borders in the cell.</param>
		/// <param name="fd">The reading order of the text.</param>
		/// <param name="context">The document context.</param>
		public void ApplyTableCellBorders(TableCellBorders borders, FlowDirection fd, DocxDocumentLoader context)
		{
			BorderSet.ApplyBorderStyle(borders, this, fd, context);
		}

		/// <summary>
		/// Set the Paragraph borders.
		/// </summary>
		/// <param name="pBorder">ParagraphBorders for Top and/or Bottom.</param>
		/// <param name="context">The document context.</param>
		public void ApplyParagraphBorders(ParagraphBorders pBorder, DocxDocumentLoader context)
		{
			ParagraphBorderLayer.CollectBorderSetters(pBorder, this, context);
		}

		/// <summary>
		/// Set the Numbering from the NumberingProperties.
		/// </summary>
		/// <param name="numberingProperties">The numbering id and level reference.</param>
		/// <param name="context">The document context.</param>
		public void ApplyNumbering(NumberingProperties numberingProperties, DocxDocumentLoader context)
		{
			// Without a numbering id the current numbering is left unchanged.
			if (numberingProperties.NumberingId == null || numberingProperties.NumberingId.Val == null)
				return;

			// -1 is passed when the paragraph gives no level reference.
			int levelReference = -1;

			if (numberingProperties.NumberingLevelReference != null)
			{
				if (numberingProperties.NumberingLevelReference.Val != null)
				{
					levelReference = numberingProperties.NumberingLevelReference.Val.Value;
				}
			}

			// Replaces any numbering this style held before.
			this.Numbering = context.GetNumbering(numberingProperties.NumberingId.Val.Value, levelReference);
		}

		/// <summary>
		/// Takes over the formatting that belongs to the property of the setter from the given style.
		/// </summary>
		/// <param name="setter">The setter that was taken over.</param>
		/// <param name="style">The style the setter comes from.</param>
		private void RemoveIfClassExists(ElementSetter setter, ResolvedStyle style)
		{
			RemoveIfClassExists(setter, style, null);
		}

		/// <summary>
		/// Takes over the formatting that belongs to the property of the setter (font, spacing or borders) from style1.
		/// Cell borders are merged with those of style2 when it defines some.
		/// </summary>
		/// <param name="setter">The setter that was taken over.</param>
		/// <param name="style1">The style the setter comes from.</param>
		/// <param name="style2">The other style.</param>
		private void RemoveIfClassExists(ElementSetter setter, ResolvedStyle style1, ResolvedStyle style2)
		{
			if (setter.Property.Name == TextElement.FontFamilyProperty.Name)
			{
				// The fonts, spacing or borders follow the setter that was kept, so the style data
				// matches the setters.
				this.Fonts = style1.Fonts;
			}
			else if (setter.Property.Name == Block.MarginProperty.Name)
			{
				// Spacing is taken only for the general FrameworkContentElement margin, not for
				// margins of specific element types.
				if (setter.TargetType == typeof(FrameworkContentElement))
				{
					this.Spacing = style1.Spacing;
				}
			}
			else if (setter.Property.Name == Block.BorderThicknessProperty.Name)
			{
				if (setter.TargetType == typeof(Table))
				{
					// Copied so later changes to this style's borders do not alter style1.
					this.TableBorders = style1.TableBorders != null ? style1.TableBorders.Copy() : null;
				}
				else if (setter.TargetType == typeof(TableCell))
				{
					// When style2 defines cell borders, both sets are merged; otherwise style1's
					// borders are copied.
					if (null != style2 && null != style2.CellBorders)
					{
						this.CellBorders = BorderSet.MergeBorders(style2.CellBorders, style1.CellBorders, style1);
					}
					else
					{
						this.CellBorders = style1.CellBorders != null ? style1.CellBorders.Copy() : null;
					}
				}
				else
				{
					// Any other target is treated as a paragraph border; the layer is shared, not
					// copied.
					this.ParagraphBorders = style1.ParagraphBorders;
				}
			}
		}

		/// <summary>
		/// Moves the matching setter of this style (and of its parents) to the style that is merged beneath it.
		/// </summary>
		/// <param name="setter">The setter to move.</param>
		/// <param name="trigger">Whether it is an extra setter or not.</param>
		private void ChangeSetter(ElementSetter setter, bool trigger)
		{
			if (null == setter)
				return;

			SetterBaseCollection setters = trigger ? this.ExtraSetters : this.Setters;

			if (setters.Count > 0)
			{
				foreach (ElementSetter styleSetter in setters)
				{
					if (setter.Property.Name == styleSetter.Property.Name && setter.TargetType == styleSetter.TargetType)
					{
						if (null == this.m_FrameworkStyle)
						{
							// Created on first use with the same Word element; ResolveBasedOn
							// merges it beneath this style.
							this.m_FrameworkStyle = new ResolvedStyle(this.m_WordStyle);
						}

						if (trigger)
						{
							this.m_FrameworkStyle.ExtraSetters.Add(styleSetter);
						}
						else
						{
							this.m_FrameworkStyle.Setters.Add(styleSetter);
						}

						// Break follows at once because the collection was changed during the
						// foreach.
						setters.Remove(styleSetter);

						break;
					}
				}
			}

			if (null != this.ParentStyle)
			{
				// Parents move their matching setter into their own m_FrameworkStyle too.
				this.ParentStyle.ChangeSetter(setter, trigger);
			}
		}
	}

}
