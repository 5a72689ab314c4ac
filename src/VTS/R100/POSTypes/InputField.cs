/*
 * Holds the settings of one input-dialog field, which are fixed once constructed and exposed
 * through getters only. The parameterless constructor gives a Text field with an empty label, an
 * empty default, and both lengths 0. No setter exists, so any other values must come through the
 * five-argument constructor.
 */
using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// One entry field of an input dialog.
    /// </summary>
    public class InputField
    {
        private string label_ = "";
        private InputFieldType fieldType_ = InputFieldType.Text;
        /// <summary>
        /// Both length limits stay 0 unless the full constructor sets them.
        /// </summary>
        private int minFieldLength_;
        private int maxFieldLength_;
        private string defaultValue_ = "";

        public InputField()
        {
        }

        /// <summary>
        /// Stores the arguments as given, with no checks: min may exceed max, and a null label or
        /// default replaces the "" defaults.
        /// </summary>
        public InputField(string label, InputFieldType fieldType, int minFieldLength, int maxFieldLength, string defaultValue)
        {
            label_ = label;
            fieldType_ = fieldType;
            minFieldLength_ = minFieldLength;
            maxFieldLength_ = maxFieldLength;
            defaultValue_ = defaultValue;
        }

        public string Label
        {
            get { return label_; }
        }

        public InputFieldType FieldType
        {
            get { return fieldType_; }
        }

        public int MinFieldLength
        {
            get { return minFieldLength_; }
        }

        public int MaxFieldLength
        {
            get { return maxFieldLength_; }
        }

        /// <summary>
        /// For a Date field the value is yyyyMMdd.
        /// </summary>
        public string DefaultValue
        {
            get { return defaultValue_; }
        }

        /// <summary>
        /// A field with label "PIN", type Text, lengths 4 and 6 and default "" prints as
        /// [Label='PIN', Type='Text', Min='4', Max='6', Default=''].
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Label='{0}', Type='{1}', Min='{2}', Max='{3}', Default='{4}']",
                label_, fieldType_, minFieldLength_, maxFieldLength_, defaultValue_);
        }
    }
}
