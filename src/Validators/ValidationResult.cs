/*
 * Pass or fail outcome of one input check. Success means there is no error message, and OK returns
 * a new instance on each access.
 */
using System;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    public sealed class ValidationResult
    {
        private ValidationResult(string errorMsg = null)
        {
            ErrorMessage = errorMsg;
        }

        public bool Success => ErrorMessage == null;

        public string ErrorMessage { get; }

        public static ValidationResult OK => new ValidationResult();

        /// <summary>
        /// Null and empty messages are rejected, so an error result can never read as success.
        /// </summary>
        public static ValidationResult Error(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                throw new ArgumentNullException(nameof(msg));
            }

            return new ValidationResult(msg);
        }
    }
}
