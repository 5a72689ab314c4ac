using System;

namespace Galsabex.Payments.VTS.R100.POSTypes
{
    /// <summary>
    /// The prompt shown at the top of a dialog.
    /// </summary>
    public class PromptInfo
    {
        private string promptText_ = "";
        private string summaryText_;
        private TextAlignment alignment_ = TextAlignment.AlignCenter;
        private string type_ = "";

        public PromptInfo()
        {
        }

        /// <param name="promptText">Prompt text.</param>
        /// <param name="summaryText">Summary text, may be null.</param>
        /// <param name="alignment">Alignment of the prompt text.</param>
        /// <param name="type">Prompt type, free text.</param>
        public PromptInfo(string promptText, string summaryText, TextAlignment alignment, string type)
        {
            promptText_ = promptText;
            summaryText_ = summaryText;
            alignment_ = alignment;
            type_ = type;
        }

        public string PromptText
        {
            get { return promptText_; }
        }

        public string SummaryText
        {
            get { return summaryText_; }
        }

        public TextAlignment Alignment
        {
            get { return alignment_; }
        }

        public string Type
        {
            get { return type_; }
        }

        /// <summary>
        /// Dialog equality compares this text, so every field is in it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Text='{0}', Summary='{1}', Align='{2}', Type='{3}']",
                promptText_, summaryText_, alignment_, type_);
        }
    }
}
