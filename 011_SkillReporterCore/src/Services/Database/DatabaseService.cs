/*
 * Stores training sessions, one app configuration row and per-user settings in a local SQLite
 * file, and uses AutoMapper to convert between data models and database entities. InitializeAsync
 * must run first, because it opens the connection that the other methods use and creates the three
 * tables. The current user cached in the runtime values service links the parts: LoadUserAsync
 * fills it from the configuration row, and session reads, saves and updates filter or stamp rows
 * by its Id, with an empty string when no user is set. Saves and single deletes also update the
 * runtime session history list. Most methods pass errors to AsyncErrorHandler and rethrow them,
 * while the configuration and user-setting reads return null instead.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using Zalrevel.Events.Models.Enums;
using MvvmCross;
using SQLite;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.DbEntity;
using SkillReporter.Core.Models.Settings;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Database
{
    public class DatabaseService : IDatabaseService
    {
        private const string DatabaseFileName = "SkillReporter.db3";
        public const SQLiteOpenFlags Flags =
           SQLiteOpenFlags.ReadWrite |
           SQLiteOpenFlags.Create |
           SQLiteOpenFlags.SharedCache;

        private readonly IMapper mapper;
        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValues;

        private SQLiteAsyncConnection database;
        /// <summary>
        /// Makes InitializeAsync delete and rebuild a failing database at most once for each
        /// service instance.
        /// </summary>
        private bool IsDatabaseRecreated = false;

        public string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseFileName);
        /// <summary>
        /// True only while LoadAllSessionsAsync or SetSessionsToUserAsync runs; each resets it in
        /// finally, so it also clears when they throw.
        /// </summary>
        public bool IsSessionLoading { get; private set; } = false;

        public DatabaseService(IMapper mapper, ISettingService settingService, IRuntimeValuesService runtimeValuesService)
        {
            this.mapper = mapper;
            this.settingService = settingService;
            runtimeValues = runtimeValuesService;
        }

        #region User

        /// <summary>
        /// Gets current user from session or database
        /// </summary>
        public async Task<UserData> LoadUserAsync()
        {
            try
            {
                // The cached user wins. The configuration row is read only while no user is
                // cached, and a configuration without a user leaves the cache null, so the next
                // call reads it again.
                if (runtimeValues.User != null)
                    return runtimeValues.User;

                var config = await GetAppConfigAsync();
                runtimeValues.User = config?.User;

                return config?.User;
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        /// <summary>
        /// Updates logged in user data
        /// </summary>
        public async Task UpdateUser(UserData model)
        {
            try
            {
                // GetAppConfigAsync returns null both when no row exists and when the read fails.
                // In either case a new configuration holding only this user is written.
                // runtimeValues.User is not changed here.
                var config = await GetAppConfigAsync();
                if (config != null)
                {
                    config.User = model;
                    await UpdateAppConfigAsync(config);
                }
                else
                    await UpdateAppConfigAsync(new AppConfigurationDataModel { User = model });
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        #endregion

        #region Database

        /// <summary>
        /// Initializes the database.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                // true selects storing DateTime values as ticks, and the third argument is the key
                // that sqlite-net passes when it opens the file.
                var connectionString = new SQLiteConnectionString(DatabasePath, true, "DATABASE_KEY_PLACEHOLDER");
                database = new SQLiteAsyncConnection(connectionString);

                try
                {
                    // CreateTableAsync creates a missing table or adds missing columns. Any
                    // exception from these three calls is treated as a corrupted database.
                    await database.CreateTableAsync(typeof(TraningSessionDbEntity));
                    await database.CreateTableAsync(typeof(AppConfigurationDbEntity));
                    await database.CreateTableAsync(typeof(UserSettingDbEntity));
                }
                catch (Exception)
                {
                    // Only the first failure starts recovery. Once the flag is set, a later
                    // failure is swallowed and InitializeAsync returns normally.
                    if (!IsDatabaseRecreated)
                    {
                        // These are resolved from the MvvmCross container before the file is
                        // touched. If resolving fails, the outer catch reports the error and
                        // rethrows it.
                        var _apiService = Mvx.IoCProvider.Resolve<IApiService>();
                        var _navigationService = Mvx.IoCProvider.Resolve<INavigationService>();

                        AnalyticProvider.TrackEvent("corrupteddbconversion", interactionType: InteractionType.LogOut);
                        // The connection is closed before File.Delete so the file is no longer
                        // held open.
                        await database.CloseAsync();

                        //Delete corrupted database
                        File.Delete(DatabasePath);
                        // The flag is set before the recursive call, so a repeat failure inside
                        // that call does not recurse again.
                        IsDatabaseRecreated = true;
                        await InitializeAsync();
                        // Deleting the file also removed the stored configuration and user, so a
                        // user still marked as logged in is signed out and sent to the welcome
                        // screen.
                        if (settingService.IsUserLogIn)
                        {
                            await _apiService.SignOutAsync();
                            await _navigationService.NavigateWelcomeAsync();
                        }
                    }
                }
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        /// <summary>
        /// database is assigned only in InitializeAsync, so calling this first throws a
        /// NullReferenceException.
        /// </summary>
        public Task CloseAsync() => database.CloseAsync();

        #endregion

        #region Session

        /// <summary>
        /// Load saved training sessions
        /// </summary>
        public async Task<List<TraningSessionDataModel>> LoadAllSessionsAsync()
        {
            try
            {
                IsSessionLoading = true;
                List<TraningSessionDbEntity> result;
                // With a cached user, only that user's rows are returned. Without one, only rows
                // saved anonymously with an empty UserId are returned.
                if (runtimeValues.User != null)
                    result = await database.Table<TraningSessionDbEntity>().Where(i => i.UserId == runtimeValues.User.Id).ToListAsync() ?? new List<TraningSessionDbEntity>();
                else
                    result = await database.Table<TraningSessionDbEntity>().Where(i => i.UserId == string.Empty).ToListAsync() ?? new List<TraningSessionDbEntity>();
                // For example, cached user "u1" with three matching rows gives a list of three
                // session models.
                return mapper.Map<List<TraningSessionDataModel>>(result);
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
            finally { IsSessionLoading = false; }
        }

        /// <summary>
        /// Save session detail to database
        /// </summary>
        /// <returns>ID of a saved training session</returns>
        public async Task<int> SaveAsync(TraningSessionDataModel model)
        {
            try
            {
                var dbModel = mapper.Map<TraningSessionDbEntity>(model);
                // The same stamp is what LoadAllSessionsAsync later filters on.
                dbModel.UserId = runtimeValues.User?.Id ?? string.Empty;
                await database.InsertAsync(dbModel);
                // The Id that dbModel holds after the insert is copied into the caller's model.
                // The history entry and later UpdateAsync or DeleteAsync calls rely on that Id.
                model.Id = dbModel.Id;

                //saving into session history as well
                runtimeValues.SessionsHistory?.Add(model);

                return dbModel.Id;
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        /// <summary>
        /// Save session detail collection to database
        /// </summary>
        public async Task SaveAsync(IEnumerable<TraningSessionDataModel> models)
        {
            try
            {
                // The inserts run one at a time with no transaction. If one fails, earlier
                // sessions stay saved and later ones are not attempted.
                foreach (var sessionModel in models)
                    await SaveAsync(sessionModel);
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        /// <summary>
        /// Delete session with requested ID from database
        /// </summary>
        public Task<int> DeleteAsync(int id)
        {
            // The history entry is removed before the database delete runs. The returned task
            // gives the number of rows deleted, which is 0 for an unknown id.
            var sessionData = runtimeValues.SessionsHistory?.FirstOrDefault(s => s.Id == id);
            if (sessionData != null)
                runtimeValues.SessionsHistory?.Remove(sessionData);
            return database.DeleteAsync<TraningSessionDbEntity>(id);
        }

        /// <summary>
        /// Delete session collection from database
        /// </summary>
        public async Task DeleteAsync(IEnumerable<int> ids)
        {
            try
            {
                // The deletes run one at a time, and the first failure stops the loop.
                foreach (var id in ids)
                    await DeleteAsync(id);
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        /// <summary>
        /// Update session data in database
        /// </summary>
        public Task UpdateAsync(TraningSessionDataModel model)
        {
            // The whole row is rewritten, matched by primary key from model.Id. UserId is stamped
            // again with the current user, so an anonymous session updated after login moves to
            // that user. The runtime history is not touched.
            var session = mapper.Map<TraningSessionDbEntity>(model);
            session.UserId = runtimeValues.User?.Id ?? string.Empty;

            return database.UpdateAsync(session);
        }

        /// <summary>
        /// Sets session to user after login without session
        /// </summary>
        public async Task SetSessionsToUserAsync()
        {
            try
            {
                IsSessionLoading = true;
                // Every row is reassigned, whatever its current UserId. For example, two anonymous
                // rows and one row for "u2" all become "u1".
                var sessions = await database.Table<TraningSessionDbEntity>().ToListAsync();
                foreach (var item in sessions)
                    item.UserId = runtimeValues.User?.Id ?? string.Empty;
                await database.UpdateAllAsync(sessions);
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
            finally { IsSessionLoading = false; }
        }

        #endregion

        #region AppConfiguration

        /// <summary>
        /// Gets application configuration from database.
        /// </summary>
        public async Task<AppConfigurationDataModel> GetAppConfigAsync()
        {
            // Any exception during the read returns null instead of being rethrown.
            try
            {
                // The table is treated as holding one row. An empty table gives a null entity,
                // which AutoMapper maps to null by default.
                var result = await database.Table<AppConfigurationDbEntity>().FirstOrDefaultAsync();
                return mapper.Map<AppConfigurationDataModel>(result);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Updates application configuration in database.
        /// </summary>
        public async Task UpdateAppConfigAsync(AppConfigurationDataModel model)
        {
            try
            {
                var result = mapper.Map<AppConfigurationDbEntity>(model);
                // The configuration is upserted so the table keeps a single row.
                var savedConfiguration = await database.Table<AppConfigurationDbEntity>().FirstOrDefaultAsync();

                if (savedConfiguration != null)
                {
                    // Copying the saved row's Id makes UpdateAsync overwrite that row instead of
                    // missing it.
                    result.Id = savedConfiguration.Id;
                    await database.UpdateAsync(result);
                }
                else
                    await database.InsertAsync(result);

            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        #endregion

        #region UserSetting

        /// <summary>
        /// Gets user settings from database. Only setting with filled UserId.
        /// </summary>
        public async Task<UserSettingModel> GetUserSettingAsync(string userId)
        {
            // A null or empty id returns null before any query, so anonymous users never get
            // stored settings.
            if (string.IsNullOrEmpty(userId))
                return null;

            try
            {
                // Each user has at most one settings row, which UpdateUserSettingAsync keeps that
                // way. Query errors return null through the catch below.
                var result = await database.Table<UserSettingDbEntity>().FirstOrDefaultAsync(item => item.UserId == userId);
                return result == null ? null : mapper.Map<UserSettingModel>(result);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Updates application user setting in database. Only setting with filled UserId.
        /// </summary>
        public async Task UpdateUserSettingAsync(UserSettingModel userSetting)
        {
            try
            {
                // Settings without a UserId are dropped without an error. A null userSetting
                // throws here, and that exception is reported and rethrown.
                if (string.IsNullOrEmpty(userSetting.UserId))
                    return;

                var result = mapper.Map<UserSettingDbEntity>(userSetting);
                // Upserts keyed by UserId. An existing row's Id is copied so it is overwritten;
                // otherwise a new row is inserted.
                var savedSettings = await database.Table<UserSettingDbEntity>().FirstOrDefaultAsync(item => item.UserId == userSetting.UserId);

                if (savedSettings != null)
                {
                    result.Id = savedSettings.Id;
                    await database.UpdateAsync(result);
                }
                else
                    await database.InsertAsync(result);
            }
            catch (Exception ex) { AsyncErrorHandler.HandleException(ex); throw; }
        }

        #endregion
    }
}
