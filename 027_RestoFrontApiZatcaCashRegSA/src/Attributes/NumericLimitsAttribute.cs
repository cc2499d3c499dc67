/*
 * Marks a property with a minimum and a maximum value, both stored as doubles for code that reads
 * the attribute.
 */
using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Attributes {
    [AttributeUsage(AttributeTargets.Property)]
    sealed class NumericLimitsAttribute : Attribute {
        public readonly double MinValue;
        public readonly double MaxValue;

        public NumericLimitsAttribute(double minValue, double maxValue) {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }
}
