/*
 * Local storage for training sessions, user data, app configuration and per-user settings, with
 * InitializeAsync and CloseAsync as explicit lifecycle calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Settings;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Database
{
    public interface IDatabaseService
    {
        bool IsSessionLoading { get; }

        string DatabasePath { get; }

        Task InitializeAsync();

        Task CloseAsync();

        Task<List<TraningSessionDataModel>> LoadAllSessionsAsync();

        /// <summary>
        /// Saving a single model returns an int, while the batch overload returns nothing.
        /// </summary>
        Task<int> SaveAsync(TraningSessionDataModel model);

        Task SaveAsync(IEnumerable<TraningSessionDataModel> models);

        /// <summary>
        /// Deletes by integer id, either one at a time with an int result or as a batch with no
        /// result.
        /// </summary>
        Task<int> DeleteAsync(int id);

        Task DeleteAsync(IEnumerable<int> ids);

        Task UpdateAsync(TraningSessionDataModel model);

        Task SetSessionsToUserAsync();

        Task<UserData> LoadUserAsync();

        Task UpdateUser(UserData model);

        Task<AppConfigurationDataModel> GetAppConfigAsync();

        Task UpdateAppConfigAsync(AppConfigurationDataModel model);

        Task<UserSettingModel> GetUserSettingAsync(string userId);

        Task UpdateUserSettingAsync(UserSettingModel userSetting);
    }
}
