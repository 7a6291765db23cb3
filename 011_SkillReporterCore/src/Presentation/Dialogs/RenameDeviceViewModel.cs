/*
 * View model for a dialog that renames a device. Prepare keeps the device from the parameter and
 * picks the title, message and description by firmware type; the Resusci and Little messages quote
 * the Placeholder. Each change to Value re-checks whether the positive button is enabled. On a
 * positive tap the trimmed name goes to the manikins service: a failure shows a warning and leaves
 * the dialog open, while a success completes the close task with a renamed result and navigates
 * back. Prepare must run first, because Placeholder and IsNumber read the stored device.
 */
using System.Threading.Tasks;

using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Presentation.Dialogs {
    public class RenameDeviceViewModel : BaseDialogViewModel<RenameDeviceParameter, RenameDeviceResult> {
        #region Fiels

        IManikinsService _manikinsService;
        IDialogService _dialogService;

        #endregion

        #region Properties

        public override string AnalyticsTitle => "Rename Device View";
        /// <summary>
        /// Enabled only when Value has at least one non-whitespace character, so null, "" and "   "
        /// all give false.
        /// </summary>
        public override bool CanPositiveTap => !string.IsNullOrEmpty(Value) && !string.IsNullOrWhiteSpace(Value);

        string value;
        public string Value
        {
            get { return value; }
            set
            {
                if (string.Equals(this.value, value))
                    return;
                // After storing, the command and CanPositiveTap are re-raised so the button
                // follows the text. Value is then assigned again with emojis removed; if nothing
                // was removed, the equality check above ends that second pass.
                if (SetProperty(ref this.value, value)) {
                    PositiveTapCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(() => CanPositiveTap);

                    Value = StringExtensions.RemoveEmojis(Value);
                }
            }
        }

        string description;
        public string Description
        {
            get { return description; }
            private set {
                if (string.Equals(description, value))
                    return;

                description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Upper-cases the firmware type for AED devices. For other devices it casts to
        /// ManikinDevice and joins the firmware type and family type with a space.
        /// </summary>
        public string Placeholder
        {
            get {
                if (device.DeviceFirmwareType == DeviceFirmwareType.Aed)
                    return string.Format("{0}", device.DeviceFirmwareType).ToUpper();

                return string.Format("{0} {1}", device.DeviceFirmwareType, ((ManikinDevice)device).FamilyType);
            }
        }

        /// <summary>
        /// True only for the Little and Aed firmware types.
        /// </summary>
        public bool IsNumber => (device.DeviceFirmwareType == DeviceFirmwareType.Little || device.DeviceFirmwareType == DeviceFirmwareType.Aed);

        #endregion

        #region Fields

        /// <summary>
        /// Set in Prepare; Placeholder and IsNumber read it.
        /// </summary>
        ZalrevelDevice device;

        #endregion

        #region Constructors

        public RenameDeviceViewModel(IManikinsService manikinsService,
                                     IDialogService dialogService) {

            _manikinsService = manikinsService;
            _dialogService = dialogService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Firmware types other than these three leave Title, Message and Description unchanged.
        /// </summary>
        public override void Prepare(RenameDeviceParameter parameter) {
            device = parameter.Device;

            switch (device.DeviceFirmwareType) {
                case DeviceFirmwareType.Aed:
                    Title = Resources.RenameDeviceView_Title_Aed;
                    Message = Resources.RenameDeviceView_Message_Aed;
                    Description = Resources.RenameDeviceView_Description_Aed;
                    break;
                case DeviceFirmwareType.Resusci:
                    Title = Resources.RenameDeviceView_Title_Resusci;
                    // The message ends with the placeholder in double quotes, followed by a full
                    // stop.
                    Message = Resources.RenameDeviceView_Message_Resusci + " \"" + Placeholder + "\".";
                    Description = Resources.RenameDeviceView_Description_Resusci;
                    break;
                case DeviceFirmwareType.Little:
                    Title = Resources.RenameDeviceView_Title_Little;
                    Message = Resources.RenameDeviceView_Message_Little + " \"" + Placeholder + "\".";
                    Description = Resources.RenameDeviceView_Description_Little;
                    break;
            }
        }

        protected override void OnNegativeTap() {
            base.OnNegativeTap();

            // TrySetResult returns false when the close task was already completed, so a second
            // close does not navigate back again.
            if (!CloseCompletionSource.TrySetResult(new RenameDeviceResult(isRenamed: false)))
                return;
            // The method is void, so navigation is started without being awaited.
            GoBack.ExecuteAsync().Forget();
        }
        protected override async Task OnPositiveTapAsync() {

            try {
                await base.OnPositiveTapAsync();

                // The finally block clears IsBusy on every exit, including the failure return and
                // exceptions.
                IsBusy = true;

                // Assigning the trimmed text goes through the setter, so the enablement
                // notifications fire again.
                Value = Value.Trim();
                bool isRenamed = await _manikinsService.RenameMinikinAsync(device, Value);
                // On failure no result is set, so the dialog stays open and the user can edit the
                // name and retry.
                if (!isRenamed) {
                    await _dialogService.ShowComfirmAsync(Resources.Warning, "Could not rename manikin", Resources.Okay, AlertObjectViewType.Warning);
                    return;
                }

                // Only the first result is kept; a tap after the dialog already completed is
                // ignored.
                if (!CloseCompletionSource.TrySetResult(new RenameDeviceResult(isRenamed)))
                    return;
                await GoBack.ExecuteAsync();
            } catch (System.Exception e) { AsyncErrorHandler.HandleException(e); throw; } finally {
                IsBusy = false;
            }
        }
        #endregion
    }
}
