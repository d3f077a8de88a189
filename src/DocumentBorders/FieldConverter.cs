namespace DocumentBorders
{
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using DocumentFormat.OpenXml.Wordprocessing;
    using DocumentFormat.OpenXml;
    using System.Text.RegularExpressions;
    using App.PictureConversion;
    using App.Shapes;
    using StringLookup;

    /// <summary>
    /// Render field codes
    /// </summary>
    internal static class FieldConverter
    {
        /// <summary>
        /// regex to parse the format switch of date and time fields
        /// </summary>
        internal static readonly Regex FieldCodeRegex =
            new Regex(StringDecoder.DecodeString(1420355945),
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// regex to parse the switches of file size fields
        /// </summary>
        internal static readonly Regex FieldResultRegex =
            new Regex(StringTable.GetMessage(1420355948),
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>kind of the current field</summary>
        private static FieldKind fieldKind = FieldKind.None;

        /// <summary>instruction text of the current field</summary>
        private static string fieldText;

        /// <summary>true while the content of a field is being processed</summary>
        private static bool isInField = false;

        /// <summary>
        /// Look at field code to determine if it is one supported by this code
        /// </summary>
        /// <param name="fieldCode">Field Code for current field</param>
        public static void ConvertFieldCode(FieldCode fieldCode)
        {
            // Instruction text only counts between a Begin and an End character. Outside a field,
            // or with empty text, the current field state stays as it is.
            if (!isInField || string.IsNullOrEmpty(fieldCode.Text))
                return;

            // Leading blanks are trimmed so the field name is the first token. A code with no
            // space after the name is ignored, so fieldKind stays None and the End character only
            // drops the marker.
            string code = fieldCode.Text.TrimStart();
            int index = code.IndexOf(' ', 0);
            if (index == -1)
                return;

            // Example: "ABC  x y " gives index 3, name "ABC" and fieldText " x y". Only trailing
            // blanks are trimmed from the argument, so extra leading blanks stay.
            string name = code.Substring(0, index);
            index++;
            fieldText = code.Substring(index, code.Length - index).TrimEnd();

            // store field type name
            if (name == ResourceStrings.GetString(1420355950))
                fieldKind = FieldKind.Hyperlink;
            else if (name == ResourceStrings.GetString(1420355951))
                fieldKind = FieldKind.Date;
            else if (name == ResourceStrings.GetString(1420355948))
                fieldKind = FieldKind.Time;
            else if (name == ResourceStrings.GetString(1420355949))
                fieldKind = FieldKind.FileSize;
            else if (name == ResourceStrings.GetString(1420355946))
                fieldKind = FieldKind.FormCheckBox;
            else if (name == ResourceStrings.GetString(1420355947))
                fieldKind = FieldKind.FormDropDown;
            else if (name == ResourceStrings.GetString(1420355944))
                fieldKind = FieldKind.FormText;
        }

        /// <summary>
        /// Add a run to display this field
        /// </summary>
        /// <param name="fieldChar">Field character stores field code information</param>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="loader">Class with data from parts of the document</param>
        /// <param name="style">Style of the run</param>
        public static void ConvertFieldChar(FieldChar fieldChar, InlineCollection inlines, DocxDocumentLoader loader, ResolvedStyle style)
        {
            // Field state lives in static fields shared by every caller, so fields must arrive in
            // document order, one document at a time.
            switch (fieldChar.FieldCharType.Value)
            {
                // A Begin while a field is still open means the earlier field never ended.
                // RemoveBeginFieldChar drops the first Begin marker it finds, which is that
                // earlier one, and its result text stays in place.
                case FieldCharValues.Begin:
                    // remove the marker of an unfinished field
                    if (isInField)
                        RemoveBeginFieldChar(inlines);
                    isInField = true;
                    fieldKind = FieldKind.None;
                    // The empty marker run carries the FieldChar. Later steps use it to find where
                    // the field starts and to read its form field data.
                    System.Windows.Documents.Run marker = new System.Windows.Documents.Run();
                    ConversionTag.AttachPayload(marker, new FieldCharHolder(fieldChar));
                    inlines.Add(marker);
                    break;
                // Nothing happens here, so the result runs after the separator stay in the inlines
                // until End decides what to do with them.
                case FieldCharValues.Separate:
                    break;
                case FieldCharValues.End:
                    // An End with no open field only clears the kind and leaves the inlines
                    // untouched.
                    if (!isInField)
                    {
                        fieldKind = FieldKind.None;
                        break;
                    }
                    isInField = false;
                    // For an unrecognised field only the marker goes, and the stored result text
                    // stays visible as plain runs.
                    if (fieldKind == FieldKind.None)
                        RemoveBeginFieldChar(inlines);
                    else
                        ConvertField(inlines, loader, style);
                    break;
                // Any other character type closes the field state without removing its marker.
                default:
                    isInField = false;
                    break;
            }
        }

        /// <summary>
        /// Replace the content of the current field by its display
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="loader">Class with data from parts of the document</param>
        /// <param name="style">Style of the run</param>
        private static void ConvertField(InlineCollection inlines, DocxDocumentLoader loader, ResolvedStyle style)
        {
            switch (fieldKind)
            {
                case FieldKind.Hyperlink:
                    ConvertHyperlinkField(inlines);
                    break;
                case FieldKind.Date:
                case FieldKind.Time:
                    ConvertDateTimeField(inlines, style);
                    break;
                case FieldKind.FileSize:
                    ConvertFileSizeField(inlines, loader, style);
                    break;
                case FieldKind.FormCheckBox:
                case FieldKind.FormDropDown:
                case FieldKind.FormText:
                    ConvertFormField(inlines, style);
                    break;
                default:
                    break;
            }

            // Cleared so the next field starts from a known state, even when the kind had no
            // handler.
            fieldKind = FieldKind.None;
            fieldText = string.Empty;
        }

        /// <summary>
        /// Remove begin field char element
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        private static void RemoveBeginFieldChar(InlineCollection inlines)
        {
            FieldCharHolder holder;
            // The loop breaks right after Remove because changing the collection would invalidate
            // the foreach enumerator.
            foreach (Inline inline in inlines)
            {
                holder = ConversionTag.ReadPayload(inline) as FieldCharHolder;
                if (holder != null && holder.GetFieldChar().FieldCharType == FieldCharValues.Begin)
                {
                    inlines.Remove(inline); break;
                }
            }
        }

        /// <summary>
        /// Replace the field content by a hyperlink
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        private static void ConvertHyperlinkField(InlineCollection inlines)
        {
            // fieldContent gets the Begin marker first, then every inline after it.
            List<Inline> fieldContent = new List<Inline>();
            RemoveFieldContent(inlines, fieldContent);

            // With only the marker there is no text to show, so nothing is added; the field
            // content has already been removed by then.
            if (fieldContent.Count < 2)
                return;

            System.Windows.Documents.Hyperlink hyperlink = new System.Windows.Documents.Hyperlink();

            // Index 0 is the marker and is skipped. The rest have already left the paragraph's
            // collection, so they can be re-parented under the hyperlink.
            for (int i = 1; i < fieldContent.Count; i++)
                hyperlink.Inlines.Add(fieldContent[i]);

            // The target is read without its blanks and quotation marks. If it is not a usable
            // URI, the hyperlink is still added, just without a target.
            try
            {
                hyperlink.NavigateUri = new System.Uri(fieldText.Trim(' ', '"'), System.UriKind.RelativeOrAbsolute);
            }
            catch (System.ArgumentException) { }
            catch (System.UriFormatException) { }
            inlines.Add(hyperlink);
        }

        /// <summary>
        /// Process date and time fields
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="style">Class with data from parts of the document</param>
        private static void ConvertDateTimeField(InlineCollection inlines, ResolvedStyle style)
        {
            // The stored result is discarded, so the field always shows the current time of
            // conversion, not the value saved in the document.
            RemoveFieldContent(inlines, null);

            // parse field code to get option if any
            string format = fieldText;

            // Without a matching switch, the whole argument text is used as the format string.
            Match match = FieldCodeRegex.Match(format);
            if (match.Success)
            {
                // set override option set
                format = match.Groups[LookupStrings.GetString(1420355950)].Value.Trim(new char[] { '"' });

                // replace format specifiers
                format = format.Replace(ResourceStrings.GetString(1420355945), LookupStrings.GetString(1420355951));
                format = format.Replace(LookupStrings.GetString(1420355948), StringDecoder.DecodeString(1420355950));
                format = format.Replace(StringDecoder.DecodeString(1420355951), StringTable.GetMessage(1420355950));
                format = format.Replace(StringTable.GetMessage(1420355951), ResourceStrings.GetString(1420355942));
                format = format.Replace(ResourceStrings.GetString(1420355943), LookupStrings.GetString(1420355951));
                format = format.Replace(LookupStrings.GetString(1420355949), StringDecoder.DecodeString(1420355950));
                format = format.Replace(StringDecoder.DecodeString(1420355948), StringTable.GetMessage(1420355950));
            }

            // An empty format falls back to a default that depends on whether this is a Time or a
            // Date field.
            if (string.IsNullOrEmpty(format))
            {
                // default format for the field kind
                if (fieldKind == FieldKind.Time)
                    format = StringDecoder.DecodeString(1420355949);
                else
                    format = StringDecoder.DecodeString(1420355946);
            }

            // The invariant culture makes day and month names and separators independent of the
            // user's locale.
            System.Windows.Documents.Run run = new System.Windows.Documents.Run(System.DateTime.Now.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
            run.Style = (System.Windows.Style)style.CloneStyle();
            inlines.Add(run);
        }

        /// <summary>
        /// Format the file size field
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="loader">Class with data from parts of the document</param>
        /// <param name="style">Style of the run</param>
        private static void ConvertFileSizeField(InlineCollection inlines, DocxDocumentLoader loader, ResolvedStyle style)
        {
            long fileSize = 0;
            string format = string.Empty;

            // As with dates, the stored result is dropped and the size is read from the document
            // at conversion time.
            RemoveFieldContent(inlines, null);

            // get file size
            fileSize = loader.GetDocumentSize().Size;

            // get option set
            format = fieldText;

            // extract scale or format option from file size
            Match m = FieldResultRegex.Match(fieldText);
            if (m.Success)
            {
                format = m.Groups[StringDecoder.DecodeString(1420355947)].Value.Trim(new char[] { '"' });

                // Leading backslashes are stripped so the scale switch is compared by its letters
                // alone.
                string scale = m.Groups[LookupStrings.GetString(1420355946)].Value.TrimStart(new char[] { '\\' });
                if (scale == StringDecoder.DecodeString(1420355944))
                {
                    // Math.Round uses banker's rounding here: 1536 bytes is 1.5 and becomes 2,
                    // 2560 bytes is 2.5 and also becomes 2, and anything under 512 bytes becomes
                    // 0.
                    fileSize = (long)System.Math.Round((fileSize / 1024.0), 0);         // KB
                }
                else if (scale == ResourceStrings.GetString(1420355940))
                {
                    // Example: 3,670,016 bytes is 3.5 MB and becomes 4.
                    fileSize = (long)System.Math.Round((fileSize / (1024.0 * 1024.0)), 0);  // MB
                }
            }

            System.Windows.Documents.Run run = new System.Windows.Documents.Run(fileSize.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
            run.Style = (System.Windows.Style)style.CloneStyle();
            inlines.Add(run);
        }

        /// <summary>
        /// Add form controls
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="style">Class with data from parts of the document</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        private static void ConvertFormField(InlineCollection inlines, ResolvedStyle style)
        {
            // The control is built from the form data on the Begin character. Its stored result
            // text is removed either way, so a missing FormFieldData leaves nothing in its place.
            FieldChar fieldChar = RemoveFieldContent(inlines, null);
            if (fieldChar == null || fieldChar.FormFieldData == null)
                return;

            FormFieldData formFieldData = fieldChar.FormFieldData;

            UIElement control = null;
            // Controls start disabled. Only an Enabled element turns them on, and an Enabled
            // element with no value counts as on.
            bool enabled = false;

            OnOffValue enabledValue = null;
            // If several control elements appear, the last one read wins.
            foreach (OpenXmlElement element in formFieldData.ChildElements)
            {
                switch (element)
                {
                    case Enabled enabledElement:
                        enabledValue = enabledElement.Val;
                        if (enabledValue == null || enabledValue.Value)
                            enabled = true;
                        break;

                    // all form field drawing code is duplicated in WordML
                    // form field support code
                    case CheckBox checkBoxElement:
                        System.Windows.Controls.CheckBox checkBox = new System.Windows.Controls.CheckBox();
                        foreach (OpenXmlElement child in checkBoxElement.ChildElements)
                        {
                            switch (child)
                            {
                                case DefaultCheckBoxFormFieldState defaultState:
                                    // A default state with no value counts as checked.
                                    checkBox.IsChecked = defaultState.Val == null || defaultState.Val.Value;
                                    break;
                                default:
                                    break;
                            }
                        }
                        control = checkBox;
                        break;
                    case DropDownListFormField dropDownElement:
                        System.Windows.Controls.ComboBox comboBox = new System.Windows.Controls.ComboBox();

                        int selectedIndex = 0;
                        foreach (OpenXmlElement child in dropDownElement.ChildElements)
                        {
                            switch (child)
                            {
                                case ListEntryFormField entry:
                                    // Each entry's value object is added as an item, in document
                                    // order.
                                    comboBox.Items.Add(entry.Val);
                                    break;
                                case DefaultDropDownListItemIndex defaultIndex:
                                    // The default index is applied after all entries are read, so
                                    // its position among the children does not matter.
                                    selectedIndex = (int)defaultIndex.Val;
                                    break;
                                default:
                                    break;
                            }
                        }
                        comboBox.SelectedIndex = selectedIndex;
                        control = comboBox;
                        break;
                    case TextInput textInputElement:
                        System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
                        foreach (OpenXmlElement child in textInputElement.ChildElements)
                        {
                            switch (child)
                            {
                                case DefaultTextBoxFormFieldString defaultText:
                                    textBox.Text = defaultText.Val;
                                    break;
                                default:
                                    break;
                            }
                        }
                        control = textBox;
                        break;
                }
            }

            // With no checkbox, drop-down or text input element, the field ends up showing
            // nothing.
            if (control == null)
                return;

            // set enabled property to false if checkbox is checked
            System.Windows.Controls.CheckBox checkBoxControl = control as System.Windows.Controls.CheckBox;
            if (checkBoxControl != null && checkBoxControl.IsChecked != null && (bool)checkBoxControl.IsChecked)
                enabled = false;
            control.IsEnabled = enabled;

            // InlineUIContainer lets a UIElement sit in the flow content, styled like the
            // surrounding run.
            InlineUIContainer container = new InlineUIContainer(control);
            container.Style = (System.Windows.Style)style.CloneStyle();
            inlines.Add(container);
        }

        /// <summary>
        /// Remove the begin field char and all content after it
        /// </summary>
        /// <param name="inlines">Inlines for a run</param>
        /// <param name="removed">Inlines to remove</param>
        /// <returns>FieldChar instance if one was found in the Inlines or null</returns>
        private static FieldChar RemoveFieldContent(InlineCollection inlines, List<Inline> removed)
        {
            bool found = false;
            FieldChar fieldChar = null;
            // When the caller passes a list, it gets the removed inlines in order, with the marker
            // first.
            List<Inline> toRemove = (removed == null) ? new List<Inline>() : removed;

            // Inlines are only collected here and removed afterwards, because removing them inside
            // the foreach would invalidate the enumerator. Everything from the first Begin marker
            // to the end of the collection goes.
            foreach (Inline inline in inlines)
            {
                if (!found)
                {
                    FieldCharHolder holder = ConversionTag.ReadPayload(inline) as FieldCharHolder;
                    if (holder != null && holder.GetFieldChar().FieldCharType == FieldCharValues.Begin)
                    {
                        found = true;
                        toRemove.Add(inline);

                        fieldChar = holder.GetFieldChar();
                    }
                }
                else
                    toRemove.Add(inline);
            }

            for (int i = 0; i < toRemove.Count; i++)
                inlines.Remove(toRemove[i]);

            // Returns null when no Begin marker is found, and in that case nothing is removed.
            return fieldChar;
        }

        /// <summary>
        /// Attached as the marker's payload so that a type test can tell field markers apart from
        /// other tagged inlines.
        /// </summary>
        private class FieldCharHolder
        {
            public FieldCharHolder(FieldChar fieldChar)
            {
                this.fieldChar = fieldChar;
            }

            public FieldChar GetFieldChar()
            {
                return fieldChar;
            }
            private FieldChar fieldChar;
        }
    }
}
