/*
 * Signals that serialized layout options text could not be read as a LayoutOptions, and keeps the
 * underlying parser error as the inner exception.
 */
using System;

namespace Format.Engine.Loader
{
    public class InvalidLayoutOptionsContentException : Exception
    {
        public InvalidLayoutOptionsContentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
