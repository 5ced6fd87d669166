using System;
using System.Runtime.Serialization;
namespace DocumentEditing {
    /// <summary>
    /// Represents an error encountered while handling a document.
    /// </summary>
    [Serializable]
    public class DocumentException:Exception {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DocumentException() {
        }
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DocumentException(string message):base(message) {
        }
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DocumentException(string message,Exception innerException):base(message,innerException) {
        }
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        protected DocumentException(SerializationInfo info,StreamingContext context):base(info,context) {
        }
    }
}
