/*
 * Holds the application options and checks the discovery timeout, which is kept as text so that
 * input which is not a number can be stored and then flagged by the validation rules. Each
 * property setter goes through SetProperty from the base class.
 */
using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Contracts.Common.Rules;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    public class AppOptionsModel : NotifyDataErrorInfo<AppOptionsModel>
    {
        private string _timeout;

        private bool _enableLogging;

        /// <summary>
        /// Constructor
        /// </summary>
        public AppOptionsModel()
        {
            // The three rules together accept only whole numbers from 1 to 120. For example, ""
            // breaks all three, "abc" breaks the second and third, "0" breaks only the second,
            // "150" breaks only the third, and "30" passes all of them.
            Rules.Add(new DelegateRule<AppOptionsModel>(nameof(DiscoveryTimeout), Resources.Validation_ErrorMsg_Timeout_EmptyString, x => !string.IsNullOrEmpty(x.DiscoveryTimeout)));
            Rules.Add(new DelegateRule<AppOptionsModel>(nameof(DiscoveryTimeout), Resources.Validation_ErrorMsg_Timeout_TooShort, x => int.TryParse(x.DiscoveryTimeout, out int val) && val > 0));
            Rules.Add(new DelegateRule<AppOptionsModel>(nameof(DiscoveryTimeout), Resources.Validation_ErrorMsg_Timeout_TooLong, x => int.TryParse(x.DiscoveryTimeout, out int val) && val <= 120));
            // Runs only after all three rules are registered, so every one of them is in place for
            // this instance.
            Rules.Apply(this);
        }

        /// <summary>
        /// Gets or sets the discovery timeout.
        /// </summary>
        /// <value>
        /// The discovery timeout.
        /// </value>
        public string DiscoveryTimeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                SetProperty(ref _timeout, value);
            }
        }

        /// <summary>
        /// Gets or sets the amc logging enabled.
        /// </summary>
        /// <value>
        /// The amc logging enabled.
        /// </value>
        public bool AmcLoggingEnabled
        {
            get
            {
                return _enableLogging;
            }
            set
            {
                SetProperty(ref _enableLogging, value);
            }
        }
    }
}
