/*
 * Extends the base training-session item with two steps that run only after the base method
 * succeeds. Starting a session records its start time, and stopping one tracks manikin lifetime
 * information. Both overrides report any exception to AsyncErrorHandler and rethrow it.
 * HaveActivity tells whether the session recorded any compression or ventilation data.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Training.Items
{
    public class TrainingSessionItemViewModel : BaseTrainingSessionItemViewModel
    {
        /// <summary>
        /// False only when both the compression list and the ventilation list are empty. The value
        /// is computed on each read and raises no change notification.
        /// </summary>
        public bool HaveActivity => SessionData.CompressionData.Any() || SessionData.VentilationData.Any();
        
        /// <inheritdoc />
        public TrainingSessionItemViewModel(ManikinDevice manikin, ISettingService settingService, IRuntimeValuesService runtimeValuesService, IManikinsService manikinsService, ICrashAnalyticsService analyticsService, IGuidelinesService guidelinesService, IDialogService dialogService, IDatabaseService databaseService, ISessionsService sessionService, CancellationToken cancellationToken, ResuscitationProtocolType protocolType) 
            : base(manikin, settingService, runtimeValuesService, manikinsService, analyticsService, guidelinesService, dialogService, databaseService, sessionService, cancellationToken, protocolType)
        {
        }
        
        /// <inheritdoc />
        public override async Task StartSessionAsync(ResuscitationProtocolType? fakeProtocolType = default)
        {
            try
            {
                await base.StartSessionAsync(fakeProtocolType);
                // Set only after the base start completes, so if the base start throws,
                // SessionStartTime keeps its previous value.
                SessionStartTime = DateTime.UtcNow.ConvertToGregorianCalendar();
            }
            catch (Exception e)
            {
                // Reported and then rethrown, so the caller's task still faults.
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }

        /// <inheritdoc />
        public override async Task StopSessionAsync(bool addDelay)
        {
            try
            {
                await base.StopSessionAsync(addDelay);
                // Runs only after the base stop returns without error. addDelay is passed straight
                // to the base method and used nowhere else here.
                await TrackManikinLifeTimeInfo();
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }
    }
}
