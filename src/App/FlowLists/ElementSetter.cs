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
        /// <param name="appliesTo">Value of the IsLocal property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="targetType">This is the target type</param>
        /// <param name="valueType">This is the source type</param>
        /// <param name="inverse">Value of the IsAnimated property</param>
        /// <param name="isFinal">Value of the IsShared property</param>
        private ElementSetter(bool appliesTo, DependencyProperty dp, object value, Type targetType, Type valueType, bool inverse, bool isFinal)
            : base(dp, value)
        {
            // The flags are stored positionally, so appliesTo backs IsLocal, inverse backs
            // IsAnimated and isFinal backs IsShared; callers must pass them in that order.
            this.appliesTo = appliesTo;
            this.targetType = targetType;
            this.valueType = valueType;
            // The parameter named inverse is exposed as IsAnimated, not as an inverse flag, and is
            // what ToString uses to append a trailing semicolon.
            this.pInverse = inverse;
            // The parameter named isFinal is exposed as IsShared; ApplyHangingIndent reads it to
            // decide whether the list takes over the paragraph padding.
            this.pIsFinal = isFinal;
        } // ctor

        #endregion

        #region Private Members

        private bool appliesTo;
        private Type targetType;
        private Type valueType;
        private bool pInverse;
        private bool pIsFinal;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the value passed as appliesTo on creation.
        /// </summary>
        public bool IsLocal
        {
            get { return this.appliesTo; }
        } // IsLocal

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
        /// Gets the sixth flag passed on creation.
        /// </summary>
        public bool IsAnimated
        {
            get { return this.pInverse; }
        }  //  IsAnimated

        /// <summary>
        /// Gets the last flag passed on creation.
        /// </summary>
        public bool IsShared
        {
            get { return this.pIsFinal; }
        }  //  IsShared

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
        /// <param name="final">Value of the IsAnimated property</param>
        public static ElementSetter Create(DependencyProperty dp, object value, bool final)
        {
            // The argument named final lands in IsAnimated, not IsShared, despite its name.
            return new ElementSetter(false, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), final, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="appliesTo">Value of the IsLocal property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="final">Value of the IsAnimated property</param>
        public static ElementSetter Create(bool appliesTo, DependencyProperty dp, object value, bool final)
        {
            return new ElementSetter(appliesTo, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), final, false);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="final">Value of the IsAnimated property</param>
        /// <param name="inverse">Value of the IsShared property</param>
        public static ElementSetter Create(DependencyProperty dp, object value, bool final, bool inverse)
        {
            // Here final lands in IsAnimated and inverse in IsShared; swapping them changes
            // whether a padding setter makes the list absorb the paragraph padding.
            return new ElementSetter(false, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), final, inverse);
        } //  Setter

        /// <summary>
        /// Creates a setter for the specified property and value.
        /// </summary>
        /// <param name="appliesTo">Value of the IsLocal property</param>
        /// <param name="dp">This is the targeted property</param>
        /// <param name="value">This is the value to set</param>
        /// <param name="final">Value of the IsAnimated property</param>
        /// <param name="inverse">Value of the IsShared property</param>
        public static ElementSetter Create(bool appliesTo, DependencyProperty dp, object value, bool final, bool inverse)
        {
            return new ElementSetter(appliesTo, dp, value, typeof(FrameworkContentElement), typeof(DocumentFormat.OpenXml.OpenXmlElement), final, inverse);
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
            return new ElementSetter(this.IsLocal, this.Property, this.Value, this.TargetType, this.ValueType, this.IsAnimated, this.IsShared);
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

                return new ElementSetter(this.IsLocal, this.Property, ix, this.TargetType, this.ValueType, this.IsAnimated, this.IsShared);
            }

            // With inner false the given thickness replaces the current value, using the same
            // sealed-or-not rule as above.
            if (!this.IsSealed)
            {
                this.Value = t;
                return this;
            }

            return new ElementSetter(this.IsLocal, this.Property, t, this.TargetType, this.ValueType, this.IsAnimated, this.IsShared);
        } //  AddThickness

        /// <summary>
        /// Returns a string that represents the current setter.
        /// </summary>
        /// <returns>A string that represents the current setter.</returns>
        public override string ToString()
        {
            // The "if ( " prefix marks local setters, and the trailing semicolon appears only when
            // IsAnimated is set; a null Value is written as the word null.
            return (this.IsLocal ? "if ( " : String.Empty) + this.TargetType.Name + App.Shapes.ResourceStrings.GetString(1420355926)
                + this.Property.Name + " = " + (this.Value != null ? this.Value.ToString() : "null") + (this.IsAnimated ? ";" : String.Empty);
        } //  ToString

        #endregion
    } //  ElementSetter
} //  namespace App.FlowLists
