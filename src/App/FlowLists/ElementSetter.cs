using System;
using System.Windows;

namespace App.FlowLists
{
    /// <summary>
    /// This is an extended setter. It carries additional flags and the types to which it applies.
    /// </summary>
    internal sealed class ElementSetter : Setter, ICloneable
    {
        #region Private Methods

        /// <summary>
        /// This private constructor is required for the ICloneable implementation.
        /// </summary>
        /// <param name="toggle">Value of the IsToggle property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="targetType">This is the target type</param>
        /// <param name="valueType">This is the source type</param>
        /// <param name="inverse">Value of the IsInverse property</param>
        /// <param name="final">Value of the IsFinal property</param>
        private ElementSetter(bool toggle, DependencyProperty dp, object value, Type targetType, Type valueType, bool inverse, bool final)
            : base(dp, value)
        {
            this.isToggle = toggle;
            this.targetType = targetType;
            this.valueType = valueType;
            // IsInverse is what ToString uses to append a trailing semicolon.
            this.isInverse = inverse;
            // ApplyHangingIndent reads IsFinal to decide whether the list takes over the
            // paragraph padding.
            this.isFinal = final;
        } // ctor

        #endregion

        #region Private Members

        private bool isToggle;
        private Type targetType;
        private Type valueType;
        private bool isInverse;
        private bool isFinal;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets a value indicating whether the setter is for a toggle property, such as bold,
        /// that a lower setter of the same inverse state switches off.
        /// </summary>
        public bool IsToggle
        {
            get { return this.isToggle; }
        } // IsToggle

        /// <summary>
        /// Gets the target type to which this styling is applied to.
        /// </summary>
        public Type TargetType
        {
            get { return this.targetType; }
        }  //  TargetType

        /// <summary>
        /// Gets the type of the source data value to be styled.
        /// </summary>
        public Type ValueType
        {
            get { return this.valueType; }
        }  //  ValueType

        /// <summary>
        /// Gets a value indicating whether the setter comes from a property turned off (val="false").
        /// </summary>
        public bool IsInverse
        {
            get { return this.isInverse; }
        }  //  IsInverse

        /// <summary>
        /// Gets a value indicating whether the setter is final, so that it is not cancelled in a merge.
        /// </summary>
        public bool IsFinal
        {
            get { return this.isFinal; }
        }  //  IsFinal

        #endregion

        #region Internal Methods

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        public static ElementSetter Create(DependencyProperty dp, object value)
        {
            // Without explicit types the setter targets FrameworkContentElement and takes any
            // OpenXmlElement as its source, with every flag false.
            return new ElementSetter(false, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), false, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="inverse">Value of the IsInverse property</param>
        public static ElementSetter Create(DependencyProperty dp, object value, bool inverse)
        {
            return new ElementSetter(false, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), inverse, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="toggle">Value of the IsToggle property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="inverse">Value of the IsInverse property</param>
        public static ElementSetter Create(bool toggle, DependencyProperty dp, object value, bool inverse)
        {
            return new ElementSetter(toggle, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), inverse, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="inverse">Value of the IsInverse property</param>
        /// <param name="final">Value of the IsFinal property</param>
        public static ElementSetter Create(DependencyProperty dp, object value, bool inverse, bool final)
        {
            // A final padding setter makes the list absorb the paragraph padding.
            return new ElementSetter(false, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), inverse, final);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="toggle">Value of the IsToggle property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="inverse">Value of the IsInverse property</param>
        /// <param name="final">Value of the IsFinal property</param>
        public static ElementSetter Create(bool toggle, DependencyProperty dp, object value, bool inverse, bool final)
        {
            return new ElementSetter(toggle, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), inverse, final);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value, targeting the specified element type.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        public static ElementSetter Create<T>(DependencyProperty dp, object value)
            where T : System.Windows.FrameworkContentElement
        {
            return new ElementSetter(false, dp, value, typeof(T), typeof(DocumentFormat.OpenXml.OpenXmlElement), false, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value, targeting the specified element and source types.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        public static ElementSetter Create<T, U>(DependencyProperty dp, object value)
            where T : System.Windows.FrameworkContentElement
            where U : DocumentFormat.OpenXml.OpenXmlElement
        {
            // Both types are fixed by the generic constraints, so TargetType is always a
            // FrameworkContentElement type and ValueType an OpenXmlElement type.
            return new ElementSetter(false, dp, value, typeof(T), typeof(U), false, false);
        } //  Setter

        /// <summary>
        /// Returns a copy of the current setter as a new ElementSetter.
        /// </summary>
        /// <returns>Returns a copy of the current ElementSetter as a new ElementSetter.</returns>
        public ElementSetter Copy()
        {
            // Property and Value are passed as they stand, so a reference-type Value is shared
            // between the original and the copy.
            return new ElementSetter(this.IsToggle, this.Property, this.Value, this.TargetType, this.ValueType, this.IsInverse, this.IsFinal);
        } //  Clone

        /// <summary>
        /// Returns a copy of the current setter as a new ElementSetter. 
        /// </summary>
        /// <returns>Returns a copy of the current ElementSetter as a new ElementSetter.</returns>
        object ICloneable.Clone()
        {
            // The explicit interface member routes to Copy so both cloning paths return the same
            // fields.
            return this.Copy();
        } //  Clone

        /// <summary>
        /// Adds the specified thickness to the value.
        /// </summary>
        /// <param name="t">The thickness to add</param>
        /// <param name="inner">true to sum the inner value with the specified one; otherwise, false to replace the current value</param>
        /// <returns>Returns a reference to itself, or a changed copy when this setter is sealed.</returns>
        public ElementSetter AddThickness(Thickness t, bool inner)
        {
            // Summing needs the current Value to be a boxed Thickness; any other value type makes
            // the cast throw InvalidCastException, and null makes it throw as well.
            if (inner)
            {
                Thickness ix = (Thickness)this.Value;
                // Each side adds separately, e.g. Left 10 plus Left 5 gives 15 while an unset Top
                // stays at its old value.
                ix.Left += t.Left;
                ix.Top += t.Top;
                ix.Right += t.Right;
                ix.Bottom += t.Bottom;

                // A Setter sealed by a style cannot be changed, so a modified copy is returned
                // instead and the caller must use the return value.
                if (!this.IsSealed)
                {
                    this.Value = ix;
                    return this;
                }

                return new ElementSetter(this.IsToggle, this.Property, ix, this.TargetType, this.ValueType, this.IsInverse, this.IsFinal);
            }

            // With inner false the given thickness replaces the current value, using the same
            // sealed-or-not rule as above.
            if (!this.IsSealed)
            {
                this.Value = t;
                return this;
            }

            return new ElementSetter(this.IsToggle, this.Property, t, this.TargetType, this.ValueType, this.IsInverse, this.IsFinal);
        } //  AddThickness

        /// <summary>
        /// Returns a string that represents the current setter.
        /// </summary>
        /// <returns>A string that represents the current setter.</returns>
        public override string ToString()
        {
            // The "if ( " prefix marks toggle setters, and the trailing semicolon appears only when
            // IsInverse is set; a null Value is written as the word null.
            return (this.IsToggle ? "if ( " : String.Empty) + this.TargetType.Name + App.Shapes.ResourceStrings.GetString(1420355926)
                + this.Property.Name + " = " + (this.Value != null ? this.Value.ToString() : "null") + (this.IsInverse ? ";" : String.Empty);
        } //  ToString

        #endregion
    } //  ElementSetter
} //  namespace App.FlowLists
