/*
 * Runs a set of input validators against one subject and folds their results into a single
 * ValidationResult.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    internal static class ValidatorsExtensions
    {
        public static async Task<ValidationResult> IsValidAsync(this IEnumerable<IInputValidator> validators, ValidationContext context, object subject, CancellationToken cancellationToken = default, IErrorHandler errorHandler = null, bool continueOnCapturedContext = true)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // ToSafeList sits outside the try, so a null or empty list, or one with a null
            // validator, throws ArgumentNullException to the caller.
            var validatorsList = validators?.ToSafeList() ?? throw new ArgumentNullException(nameof(validators));

            try
            {
                var tasks = validatorsList.Select(x => x.IsValidAsync(context, subject, cancellationToken)).ToList();

                // All validators run concurrently and must all finish before any result is read,
                // so the loop below awaits only completed tasks.
                await Task.WhenAll(tasks).ConfigureAwait(continueOnCapturedContext);

                foreach (var task in tasks)
                {
                    var result = await task.ConfigureAwait(continueOnCapturedContext);
                    if (!result.Success)
                    {
                        // The first failure in list order wins, not the first one to finish.
                        return result;
                    }
                }

                return ValidationResult.OK;
            }
            catch (Exception ex)
            {
                // A faulted or cancelled validator ends up here and becomes an error result
                // carrying the exception message instead of a throw.
                errorHandler?.Handle(ex);
                return ValidationResult.Error(string.Format(Resources.Validation_ErrorMsg_InternalError, ex.Message));
            }
        }
    }
}
