namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Ixdalin.AMCIPConfig.Contracts;
    using Ixdalin.AMCIPConfig.Contracts.Services;
    using Ixdalin.AMCIPConfig.Core.Common;
    using Ixdalin.AMCIPConfig.Core.Extensions;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.AMCIPConfig.Core.Properties;
    using Ixdalin.AMCIPConfig.Core.Services;

    /// <summary>
    /// Ui view model for device report dialog.
    /// </summary>
    public class DeviceReportViewModel : ViewModel, IDeviceReportViewModel
    {
        #region Fields
        private readonly IClipboardService _clipboardService;

        private readonly IDeviceValidationService _deviceValidationService;

        private string _reportText;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceReportViewModel"/> class.
        /// </summary>
        /// <param name="deviceValidationService">Service used to generate contents of device report.</param>
        /// <param name="clipboardService">System clipboard service.</param>
        /// <param name="closeCommand">Command used to close dialog.</param>
        /// <param name="cmdFactory">Command factory.</param>
        /// <param name="context">View model context with a device provided.</param>
        public DeviceReportViewModel(IDeviceValidationService deviceValidationService, IClipboardService clipboardService, ICloseCommand closeCommand, ICommandFactory cmdFactory, ViewModelContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (cmdFactory == null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            this._clipboardService = clipboardService ?? throw new ArgumentNullException(nameof(clipboardService));

            this._deviceValidationService = deviceValidationService ?? throw new ArgumentNullException(nameof(deviceValidationService));

            // A null device list also fails this check, because a null count is not equal to 1.
            if (context.Devices?.Count != 1)
            {
                throw new ArgumentException(@"Exactly one device must be provided", nameof(context));
            }

            this.CloseCommand = closeCommand ?? throw new ArgumentNullException(nameof(closeCommand));

            // Copy is disabled until the report has been built, so empty text never reaches the
            // clipboard.
            this.CopyCommand = cmdFactory.CreateDelegateCommand(_ => this._clipboardService.Text = this.ReportText, _ => !string.IsNullOrEmpty(this.ReportText));

            // The report is built when the view loads, not in the constructor. ReportText stays
            // null until validation finishes.
            this.LoadedCommand = cmdFactory.CreateCompositeCommand(
                cmdFactory.CreateAsyncCommand(_ => this.FormatMessageAsync(context.Devices[0])));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets command to close dialog.
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Gets command executed when the view model is loaded.
        /// </summary>
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Gets command used to copy report to system clipboard.
        /// </summary>
        public ICommand CopyCommand { get; }

        /// <summary>
        /// Gets or sets contents of report text.
        /// </summary>
        public string ReportText
        {
            get => this._reportText;

            set => this.SetProperty(ref this._reportText, value);
        }

        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Releases resources associated with view model.
        /// </summary>
        public override void Dispose()
        {
            foreach (var cmd in new[] { this.CopyCommand, this.LoadedCommand, this.CloseCommand })
            {
                (cmd as IDisposable)?.Dispose();
            }
        }

        #endregion

        private async Task FormatMessageAsync(Device device)
        {
            // The awaits use ConfigureAwait(false), so ReportText may be set off the UI thread.
            // This relies on SetProperty notifying correctly from that thread.
            var validationErrors = await this._deviceValidationService.GetValidationErrorsAsync(device).ConfigureAwait(false);

            var reportBuilder = new StringBuilder();
            // Each resource is a format string whose {0} placeholder takes the value. Every line
            // is followed by AppendLine.
            reportBuilder.AppendFormat(Core.Properties.Resources.DeviceReport_DeviceName, device.NetworkSettings.Hostname);
            reportBuilder.AppendLine();
            reportBuilder.AppendFormat(Core.Properties.Resources.DeviceReport_SerialNo, device.SerialNo);
            reportBuilder.AppendLine();
            reportBuilder.AppendFormat(Core.Properties.Resources.DeviceReport_MacAddress, device.MacAddress);
            reportBuilder.AppendLine();
            reportBuilder.AppendFormat(Core.Properties.Resources.DeviceReport_IPEndpoint, device.EndPoint);
            reportBuilder.AppendLine();
            // The blank line separates the device identity from the list of issues.
            reportBuilder.AppendLine();
            reportBuilder.AppendLine(Core.Properties.Resources.DeviceReport_DetectedIssues);
            // When there are no validation errors, the report ends with the issues header and
            // nothing under it.
            foreach (var validationError in validationErrors)
            {
                reportBuilder.AppendFormat("- {0}", validationError);
                reportBuilder.AppendLine();
            }

            this.ReportText = reportBuilder.ToString();
        }
    }
}
