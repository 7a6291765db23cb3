/*
 * Dialog that downloads a new app build, saves it and opens it, showing the download progress
 * meanwhile. Prepare must run first to store the target version. Initialize then sets the heading
 * and starts the download without awaiting it. Progress reports pass through a Progress<int> whose
 * handler is attached in Subscribe and detached in Unsubscribe. Whether the download succeeds or
 * fails, the dialog always closes itself at the end.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using Xamarin.Essentials;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Files;

namespace SkillReporter.Core.Presentation.Dialogs.UpdateApp
{
    public class UpdateAppViewModel : BaseDialogViewModel<UpdateAppParameter>
    {
        //Variables
        private readonly IApiService apiService;
        private readonly IFileService fileService;
        private readonly IUserDialogs userDialogs;
        private readonly ICrashAnalyticsService analyticsService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Last reported percentage, 0 to 100, read by ProgressText and ProgressValue.
        /// </summary>
        private int _progress;
        private string _updateText;
        private ApplicationVersion _applicationVersion;
        /// <summary>
        /// Progress&lt;T&gt; raises ProgressChanged on the synchronization context current at
        /// construction, so building it on the UI thread lets the handler update bindings directly.
        /// </summary>
        private readonly Progress<int> _progressReported;

        //Constructor

        public UpdateAppViewModel(
            //Services
            IApiService apiService,
            IFileService fileService,
            IUserDialogs userDialogs,
            ICrashAnalyticsService analyticsService,
            IDialogService dialogService)
        {
            this.apiService = apiService;
            this.fileService = fileService;
            this.userDialogs = userDialogs;
            this.analyticsService = analyticsService;
            this.dialogService = dialogService;

            _progressReported = new Progress<int>();
        }

        //Properties

        public override string AnalyticsTitle => "Update App View";

        public string ProgressText => $"{Resources.UpdateAppView_Installing} {_progress}%";

        /// <summary>
        /// Scales the percentage to 0..1 for a progress bar, for example 45 becomes 0.45.
        /// </summary>
        public float ProgressValue => _progress / 100f;

        public string UpdateText
        {
            get => _updateText;
            set
            {
                if (string.Equals(_updateText, value))
                    return;
                SetProperty(ref _updateText, value);
            }
        }

        //Methods

        public override Task Initialize()
        {
            // Relies on Prepare having stored _applicationVersion; without it this line throws.
            UpdateText = Resources.UpdateAppView_Whats_New_In_Version + " " + _applicationVersion.Version;
            // The download runs in the background so that initialization finishes and the dialog
            // can show progress.
            DownloadFile().Forget();
            return base.Initialize();
        }

        public override void Prepare(UpdateAppParameter parameter)
        {
            _applicationVersion = parameter.ApplicationVersion;
        }

        protected override void Subscribe()
        {
            _progressReported.ProgressChanged += ProgressReportedProgressChanged;

            base.Subscribe();
        }

        protected override void Unsubscribe()
        {
            _progressReported.ProgressChanged -= ProgressReportedProgressChanged;

            base.Unsubscribe();
        }

        private async Task DownloadFile()
        {
            try
            {
                try
                {
                    try
                    {
                        // A null or malformed Url throws here, and the inner catch handles it like
                        // any other failure.
                        var uri = new Uri(_applicationVersion.Url);
                        var data = await apiService.LoadNewAppAsync(uri, _progressReported);
                        // The last path segment becomes the file name, for example "app.apk" from
                        // a path "/builds/app.apk". The using disposes the file's stream once the
                        // block ends, after the file has been opened.
                        using var file = await fileService.SaveFileAsync(data, uri.Segments?.LastOrDefault());
                        // Returning here still runs the finally block, so the dialog closes after
                        // the toast.
                        if (file == null)
                        {
                            userDialogs.Toast("Failed to download update.");
                            return;
                        }

                        await dialogService.ShowComfirmAsync(
                            Resources.DialogView_Download_Completed,
                            Resources.DialogView_Open_New_App_File,
                            Resources.Locate_File,
                            AlertObjectViewType.Download);

                        // On iOS a 500 ms pause separates closing the confirmation dialog from
                        // opening the file.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                            await Task.Delay(500);

                        await fileService.OpenFileAsync(file.Path);
                    }
                    catch (Exception ex)
                    {
                        // Download, save, dialog and open failures are all logged and reported by
                        // a toast instead of being propagated.
                        analyticsService.TrackError(ex);
                        userDialogs.Toast("Failed to download update.");
                    }
                }
                finally
                {
                    // Closes the dialog on every path: success, the null-file return, or a caught
                    // failure.
                    await GoBack.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from outside the inner catch, such as those thrown by GoBack,
                // reach here; they are reported and then rethrown.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        private void ProgressReportedProgressChanged(object sender, int progressPercent)
        {
            // Stores the new percentage and notifies both derived properties, since neither has a
            // setter of its own.
            _progress = progressPercent;
            RaisePropertyChanged(nameof(ProgressText));
            RaisePropertyChanged(nameof(ProgressValue));
        }
    }
}
