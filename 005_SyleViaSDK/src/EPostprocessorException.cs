/*
 * Defines the exception type raised for postprocessor errors, carrying only a message.
 */
using System;
using System.Xml.Serialization;

namespace SyleVia.SDK
{
    public class EPostprocessorException : Exception
    {
        public EPostprocessorException(string message) : base(message)
        {
        }
    }
}
