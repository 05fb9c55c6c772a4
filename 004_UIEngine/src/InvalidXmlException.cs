/*
 * Exception type thrown when configuration XML or a parameter's type does not fit what a bean or
 * schema expects.
 */
using System;
namespace UI_Engine
{
    [Serializable]
    internal class InvalidXmlException : Exception
    {
        #region Constructors

        public InvalidXmlException()
        {
        }

        public InvalidXmlException(string message) : base(message) { }

        public InvalidXmlException(string message, Exception innerException) : base(message, innerException) { }

        #endregion
    }
}
