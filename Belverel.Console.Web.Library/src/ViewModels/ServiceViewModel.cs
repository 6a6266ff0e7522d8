/*
 * Presents a Service entity for display, passing most properties straight through to it and
 * converting its UTC timestamps to local time with the TimeZoneManager. CheckPointDuration and
 * FlagStatus both measure how long ago the service last checkpointed, using the manager's UtcNow.
 * FlagStatus grades that age using poll intervals read from ISettings.
 */
using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels {
    [Serializable]
    public class ServiceViewModel {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly Service _Service;
        private readonly ISettings _Settings;

        public int ID { get { return _Service.ID; } set { _Service.ID = value; } } 
        public string AgentName { get { return _Service.AgentName; } set { _Service.AgentName = value; } } 
        public string Name { get { return _Service.Name; } set { _Service.Name = value; } }
        public string Type { get { return _Service.Type; } set { _Service.Type = value; } }
        public ServiceStartMode StartMode { get { return _Service.StartMode; } set { _Service.StartMode = value; } }
        public ServiceStatus Status { get { return _Service.Status; } set { _Service.Status = value; } }
        public string DependencyName { get { return _Service.DependencyName; } set { _Service.DependencyName = value; } }
        /// <summary>
        /// The entity holds UTC; the getter converts to local time and the setter converts back to
        /// UTC.
        /// </summary>
        public DateTime? StartedAt { get { return _TimeZoneManager.ToLocal(_Service.StartedAt); } set { _Service.StartedAt = _TimeZoneManager.ToUtc(value); } }
        public DateTime? CheckPointAt { get { return _TimeZoneManager.ToLocal(_Service.CheckPointAt); } set { _Service.CheckPointAt = _TimeZoneManager.ToUtc(value); } }
        public string RunningAs { get { return _Service.RunningAs; } set { _Service.RunningAs = value; } }

        /// <summary>
        /// Only the Hours, Minutes and Seconds components are shown, so days drop out: 1 day 2 h 3
        /// min 4 s since the checkpoint reads "+02:03:04". Null unless both StartedAt and
        /// CheckPointAt are set.
        /// </summary>
        public string CheckPointDuration {
            get {
                if (_Service.StartedAt.HasValue) {
                    if (_Service.CheckPointAt.HasValue) {
                        var dur = _TimeZoneManager.UtcNow.Subtract(_Service.CheckPointAt.Value);
                        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}", dur.Hours, dur.Minutes, dur.Seconds);
                    }
                }
                return null;
            }
        }

        public StatusFlag FlagStatus {
            get {
                if (_Service.StartedAt.HasValue) {
                    if (_Service.CheckPointAt.HasValue) {
                        // The maintenance interval is the default; an exact match on the agent
                        // service's assembly-qualified type name switches to the agent interval.
                        var intervalInSeconds = _Settings.GetSetting<int>(SettingKey.AgentMaintenanceServiceInterval);
                        if (_Service.Type == "Belverel.Console.Services.AgentService, Belverel.Console.Services")
                            intervalInSeconds = _Settings.GetSetting<int>(SettingKey.AgentServiceInterval);
                        if (_Service.Type == "Belverel.Console.Services.AgentMaintenanceService, Belverel.Console.Services")
                            intervalInSeconds = _Settings.GetSetting<int>(SettingKey.AgentMaintenanceServiceInterval);

                        // Grades checkpoint age by multiples of the interval: with 30 s, an age up
                        // to 120 s gives Flag1, up to 240 s gives Flag2, and anything beyond gives
                        // Flag3.
                        if (_TimeZoneManager.UtcNow > _Service.CheckPointAt.Value.Add(new TimeSpan(0, 0, 0, intervalInSeconds * 4, 0)))
                            if (_TimeZoneManager.UtcNow > _Service.CheckPointAt.Value.Add(new TimeSpan(0, 0, 0, intervalInSeconds * 8, 0)))
                                return StatusFlag.Flag3;
                            else
                                return StatusFlag.Flag2;
                        else
                            return StatusFlag.Flag1;
                    }
                }
                // Flag0 when the service has no start time or no checkpoint.
                return StatusFlag.Flag0;
            }
        }

        public ServiceViewModel(TimeZoneManager timeZoneManager, ISettings settings, Service service) {
            _TimeZoneManager = timeZoneManager;
            _Service = service;
            _Settings = settings;
        }

        /// <summary>
        /// Levels returned by FlagStatus, from no checkpoint data up through increasingly stale
        /// checkpoints.
        /// </summary>
        public enum StatusFlag {
            Flag0,
            Flag1,
            Flag2,
            Flag3
        }
    }
}
