namespace Ralranor.ExceptionBase {
    /// <summary>
    /// How far RalranorException.Format follows the chain of inner exceptions.
    /// </summary>
    public enum ExceptionFormatMode {
        /// <summary>Stops at the first inner exception of this family.</summary>
        RecurseUntilFirstNative,
        /// <summary>Follows the whole chain.</summary>
        RecurseAll
    }

    /// <summary>
    /// How RalranorException.Format joins the texts of the chain.
    /// </summary>
    public enum ExceptionFormatStyle {
        /// <summary>One line, joined by " --> ".</summary>
        SingleLine,
        /// <summary>One line per exception.</summary>
        MultipleLines
    }
}
