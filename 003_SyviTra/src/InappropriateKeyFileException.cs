/*
 * Declares a serializable exception type for a rejected key file, offering the usual constructors
 * that forward message and inner exception to Exception.
 */
using System;

namespace SyviTra
{
    [Serializable]
    public class InappropriateKeyFileException : Exception
    {
        public InappropriateKeyFileException()
        {
        }

        public InappropriateKeyFileException(string message)
            : base(message)
        {
        }

        public InappropriateKeyFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo during deserialization, as the
        /// Serializable attribute expects.
        /// </summary>
        protected InappropriateKeyFileException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
