/*
 * Defines the two exception types the HTML builder throws: TagException for tag name and content
 * checks, and AttributeException for attribute name and value checks. Both only pass a message, a
 * source and an optional inner exception to the RalranorException constructors.
 */
using System; 


namespace Ralranor.Text.Html
{
    public class TagException : Ralranor.ExceptionBase.RalranorException
    {
        public TagException(string message, string source) : base(message, source)
        {
        }

        public TagException(string message, string source, Exception innerException)
            : base(message, source, innerException)
        {
        }
    }

    public class AttributeException : Ralranor.ExceptionBase.RalranorException
    {
        public AttributeException(string message, string source) : base(message, source)
        {
        }

        public AttributeException(string message, string source, Exception innerException)
            : base(message, source, innerException)
        {
        }
    }
}
