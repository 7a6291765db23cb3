/*
 * Keeps a per-day list of device ids, stored as JSON in the setting service's
 * LifeTimeDataLoggerManikins value. The constructor loads that list once. A missing or empty
 * value, or a stored list from an earlier day, is replaced with a fresh list dated today.
 * IsTodayLogged checks the in-memory list, and AddDevice appends to it and writes the whole list
 * back.
 */
using System;
using SkillReporter.Core.Services.Settings;
using Newtonsoft.Json;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    public class ManikinLifeTimeDataHelper
    {
        private readonly LifeTimeLoggerDevices lifeTimeLoggerDevices;
        private readonly ISettingService settingService;

        public ManikinLifeTimeDataHelper(ISettingService settingService)
        {
            this.settingService = settingService;
            lifeTimeLoggerDevices = this.ReadData();
        }

        public bool IsTodayLogged(string deviceId)
        {
            return lifeTimeLoggerDevices.Exists(deviceId);
        }

        public void AddDevice(string deviceId)
        {
            lifeTimeLoggerDevices.Add(deviceId);
            // Each add rewrites the full serialized list. Ids are not checked for duplicates, so
            // adding the same id again stores it twice.
            this.SaveData();
        }

        private void SaveData()
        {
            settingService.LifeTimeDataLoggerManikins = JsonConvert.SerializeObject(lifeTimeLoggerDevices);
        }

        private LifeTimeLoggerDevices ReadData()
        {
            LifeTimeLoggerDevices readResult = null;
            var serializedValue = settingService.LifeTimeDataLoggerManikins;
            if (!string.IsNullOrEmpty(serializedValue))
            {
                readResult = JsonConvert.DeserializeObject<LifeTimeLoggerDevices>(serializedValue);
            }

            // A list stamped with any date other than today is dropped, so ids logged on an
            // earlier day count as not logged.
            if (readResult == null || readResult.LoggedDate != DateTime.Today)
            {
                readResult = new LifeTimeLoggerDevices();
            }

            return readResult;
        }
    }

    public class LifeTimeLoggerDevices
    {
        public DateTime LoggedDate { get; set; }
        public System.Collections.Generic.List<string> DeviceIds { get; set; }

        public LifeTimeLoggerDevices()
        {
            LoggedDate = DateTime.Today;
            DeviceIds = new System.Collections.Generic.List<string>();
        }

        public void Add(string deviceId)
        {
            DeviceIds?.Add(deviceId);
        }

        public bool Exists(string deviceId)
        {
            return DeviceIds?.Contains(deviceId) ?? false;
        }
    }
}
