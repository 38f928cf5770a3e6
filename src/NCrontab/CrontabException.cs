using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace NCrontab
{
    /// <summary>
    /// Represents the errors associated with parsing invalid formatted crontab strings.
    /// </summary>
    
    [ Serializable() ]
    public class CrontabException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CrontabException class.
        /// </summary>
        
        public CrontabException() : 
            base("Crontab error.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the CrontabException class with a specified error message.
        /// </summary>

        public CrontabException(string message) : 
            base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CrontabException class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>

        public CrontabException(string message, Exception innerException) : 
            base(message, innerException)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the CrontabException class from a specified System.Runtime.Serialization.SerializationInfo  and 
        /// System.Runtime.Serialization.StreamingContext .
        /// </summary>

        protected CrontabException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
    }
}
