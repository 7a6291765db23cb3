/*
 * Runs a firmware update or downgrade for a device as soon as the dialog initializes, and shows
 * its progress. Prepare stores the device and a flag that chooses update or downgrade, and
 * Initialize starts InstallFirmware without awaiting it. Progress reports arrive through a
 * Progress<T> handler that sets the bar value, title and progress text. When the run ends, the
 * finished and success flags switch Message to a result text and the outcome is written to
 * CloseCompletionSource. TryAgainCommand reruns the same install.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Firmware;

namespace SkillReporter.Core.Presentation.Dialogs
{
    public class InstallFirmwareViewModel : BaseDialogViewModel<InstallFirmwareParameter, InstallFirmwareResult>
    {
        #region Fields

        private readonly IFirmwareService firmwareService;
        private float progressValue;
        private ZalrevelDevice device;
        private Progress<UpdatingFirmwareProgress> progress;
        private bool isUpdating;
        private string _progressText;
        public override string AnalyticsTitle => "Install Firmware View";

        #endregion

        #region Properties

        public float ProgressValue
        {
            get => progressValue;
            set
            {
                if (progressValue == value)
                    return;

                SetProperty(ref progressValue, value);
            }
        }

        public string ProgressText
        {
            get => _progressText;
            private set
            {
                if (string.Equals(_progressText, value))
                    return;

                _progressText = value;
                RaisePropertyChanged(() => ProgressText);
            }
        }

        /// <summary>
        /// Message is computed from the two state flags instead of being stored, so their setters
        /// raise Message themselves. Before completion the in-progress text shows; after it, either
        /// the failure text or a success text chosen by the device's firmware type.
        /// </summary>
        public override string Message
        {
            get
            {
                if (!HasUpdatingFinished)
                    return Resources.InstallDeviceUpdateView_Message;

                if (!IsUpdatingSuccessfully)
                    return Resources.InstallFirmwareView_Failed;

                return device?.DeviceFirmwareType == DeviceFirmwareType.Aed
                    ? Resources.InstallFirmwareView_Device_Success
                    : Resources.InstallFirmwareView_Manikin_Success;
            }
        }

        private bool hasUpdatingFinished;

        public bool HasUpdatingFinished
        {
            get => hasUpdatingFinished;
            private set
            {
                if (hasUpdatingFinished == value)
                    return;

                hasUpdatingFinished = value;
                RaisePropertyChanged(() => Message);
                RaisePropertyChanged(() => HasUpdatingFinished);
            }
        }

        private bool isUpdatingSuccessfully;

        public bool IsUpdatingSuccessfully
        {
            get => isUpdatingSuccessfully;
            private set
            {
                if (isUpdatingSuccessfully == value)
                    return;

                isUpdatingSuccessfully = value;
                RaisePropertyChanged(() => Message);
                RaisePropertyChanged(() => IsUpdatingSuccessfully);
            }
        }

        public MvxAsyncCommand TryAgainCommand { get; }

        #endregion

        public InstallFirmwareViewModel(IFirmwareService firmwareService)
        {
            this.firmwareService = firmwareService;
            TryAgainCommand = new MvxAsyncCommand(OnTryAgainAsync);
        }

        public override void Prepare(InstallFirmwareParameter parameter)
        {
            device = parameter.Device;
            isUpdating = parameter.IsUpdating;
        }

        /// <summary>
        /// Initialize returns without waiting for the install; failures are handled inside
        /// InstallFirmware.
        /// </summary>
        public override Task Initialize()
        {
            InstallFirmware().Forget();
            return base.Initialize();
        }

        private async Task InstallFirmware()
        {
            try
            {
                Title = Resources.InstallFirmwareView_Initializing;

                // Progress<T> raises ProgressChanged on the synchronization context that is
                // current when it is constructed. A new instance and subscription are created for
                // each run, including retries.
                progress = new Progress<UpdatingFirmwareProgress>();
                progress.ProgressChanged += OnProgressChanged;

                // A false return and a thrown exception both end with IsUpdatingSuccessfully
                // false; exceptions are also sent to crash analytics.
                IsUpdatingSuccessfully = isUpdating
                        ? await firmwareService.UpdateFirmwareAsync(device, progress)
                        : await firmwareService.DowngradeFirmwareAsync(device, progress);
            }
            catch (Exception exception)
            {
                IsUpdatingSuccessfully = false;
                CrashAnalyticsService.Instance.TrackError(exception);
            }
            finally
            {
                // The handler is unsubscribed so late reports from this run no longer touch the
                // view, and then the outcome is published. On a later retry, TrySetResult keeps
                // the first result if one was already set.
                progress.ProgressChanged -= OnProgressChanged;
                HasUpdatingFinished = true;
                Title = IsUpdatingSuccessfully
                    ? $"{Resources.UpdateAedFirmwareView_Title_Done}!"
                    : Resources.UpdateAedFirmwareView_Title_Failed;

                await RaisePropertyChanged(() => Message);

                CloseCompletionSource.TrySetResult(new InstallFirmwareResult(IsUpdatingSuccessfully));
            }
        }

        private void OnProgressChanged(object sender, UpdatingFirmwareProgress e)
        {
            // Reports are divided by 100 for the bar, so a report of 50 becomes 0.5, and the text
            // multiplies it back to show 50%.
            ProgressValue = e.Progress / 100f;
            // For Aed firmware the title names "aed" and the text names the module; for other
            // types the module goes in the title and the text uses the installing label.
            if (device.DeviceFirmwareType == DeviceFirmwareType.Aed)
            {
                Title = string.Format(Resources.InstallDeviceUpdateView_Title_Mask, "aed", e.Version);
                ProgressText = $"{e.Module} {ProgressValue * 100}%";
                return;
            }

            Title = string.Format(Resources.InstallDeviceUpdateView_Title_Mask, e.Module, e.Version);
            ProgressText = $"{Resources.UpdateAppView_Installing} {ProgressValue * 100}%";
        }

        private Task OnTryAgainAsync()
        {
            return InstallFirmware();
        }
    }
}
