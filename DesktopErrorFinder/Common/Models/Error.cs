namespace DesktopErrorFinder.Common.Models
{
    /// <summary>
    /// Data model for one flagged problem in the checked text, with its rule, position, suggested
    /// fixes, language and display color.
    /// </summary>
    public class Error
    {
        /**
         * Signifies whether or not the check is a paragraph-level check.
         */
        public bool isParagraphLevelCheck { get; set; }

        /**
         * The rule causing the Error.
         */
        public Rule rule { get; set; }

        /**
         * Indicates whether the rule that applies to this Error indicates a spelling error.
         */
        public bool isSpellingError { get; set; }

        /**
         * Indicates whether the rule that applies to this Error indicates a style error.
         */
        public bool isStyleError { get; set; }

        /**
         * Indicates whether the rule that applies to this Error indicates a punctuation error.
         */
        public bool isPunctuationError { get; set; }

        /**
         * Indicates whether the rule that applies to this Error indicates a picky rule.
         */
        public bool isPicky { get; set; }

        /// <summary>
        /// No code here reads or sets this value, so its range and meaning come only from whoever
        /// fills it.
        /// </summary>
        public int contextForSureMatch { get; set; }

        /**
         * A description that elaborates on the reason the Error is happening or being flagged.
         */
        public string description { get; set; }

        /**
         * A short description that gives a rationale of why the Error is happening or being flagged.
         */
        public string shortDescription { get; set; }

        /**
         * The starting character position (zero-index) for where the Error is happening.
         */
        public int start { get; set; }

        /**
         * The ending character position (zero-index) for where the Error ends.
         */
        public int end { get; set; }

        /**
         * The amount of characters in the Error.
         */
        public int length { get; set; }

        /**
         * What hit the Error rule.
         */
        public string originalPhrase { get; set; }

        /**
         * The phrase for which the Error has been flagged.
         */
        public string contextPhrase { get; set; }

        /**
         * Contains the full sentence that holds the Error.
         */
        public string longContextPhrase { get; set; }

        /**
         * An array of potential fixes that could be applied to the Error.
         */
        public System.Collections.ObjectModel.ObservableCollection<Fix> fixes { get; set; }

        /// <summary>
        /// Identifier of this Error instance, kept as a string; nothing here enforces uniqueness.
        /// </summary>
        public string id { get; set; }

        /**
         * The language detected for the Error instance for the Check where the Error is found.
         */
        public LanguageInError language { get; set; }

        /// <summary>
        /// Color used to show this Error, held as a plain string with no format check in this
        /// class.
        /// </summary>
        public string ErrorColor { get; set; }
    }
}
