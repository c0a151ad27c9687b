/*
 * Pairs a display string with its underlying value for a combo box entry; two items are equal when
 * both their strings and their values match by Object.Equals, which treats two nulls as equal.
 */
using System;

namespace brireBex.View_Controllers.Value_Converters
{
    class ComboBoxStringItem : IEquatable<ComboBoxStringItem>
    {
        public string StringValue { get; private set; }
        public object PFMValue { get; private set; }

        public ComboBoxStringItem(string stringValue, object pfmValue)
        {
            this.StringValue = stringValue;
            this.PFMValue = pfmValue;
        }

        public bool Equals(ComboBoxStringItem other)
        {
            return
                (Object.Equals(this.StringValue, other.StringValue))
                && Object.Equals(this.PFMValue, other.PFMValue);
        }
    }
}
