/*
 * Measures how long install and startup take, using Unity's `realtimeSinceStartup`, and reports
 * the results to `AnalyticsService`. It also attaches an `FPSRecorder` when remote config enables
 * FPS reporting. Startup timing keeps two clocks: a total clock set by `StartStartupTimer`, and a
 * phase clock that each `TrackStartupEvent` restarts. Each milestone therefore reports both the
 * time since the previous milestone and the time since start. `OnApplicationPause` adds up
 * backgrounded time, which is subtracted from every reported duration. The install timer reports
 * at most once per device through a `PlayerPrefs` flag unless forced, and once started it marks
 * later startup events as install runs.
 */
using UnityEngine;

namespace Cymetec
{
    public class PerformanceReportingManager : MonoBehaviour
    {
        /// <summary>
        /// Only the presence of this `PlayerPrefs` key is checked; the stored value 1 is never read
        /// back.
        /// </summary>
        const string INSTALL_TIME_KEY = "SP.Performance.InstallTime";

        SPRemoteConfig remoteConfig;

        /// <summary>
        /// Both startup clocks are set and cleared together, and null on either one means the
        /// startup timer is idle.
        /// </summary>
        private float? phaseTimeStopwatch;
        private float? totalTimeStopwatch;
       
        /// <summary>
        /// Null means the install timer is idle; both install methods guard on this.
        /// </summary>
        private float? installTimeStopwatch;

        /// <summary>
        /// Seconds spent paused since the matching timer started, subtracted from the elapsed time
        /// when a duration is reported.
        /// </summary>
        private float startupTimePaused = 0f;
        private float phaseTimePaused = 0f;
        private float installTimePaused = 0f;
        /// <summary>
        /// Set when the app goes to the background and read on resume to measure the pause length.
        /// </summary>
        private float pauseStartTime;

        FPSRecorder fpsRecorder;

        /// <summary>
        /// Set by `StartInstallTimer` and never cleared here, so every startup event reported later
        /// in this session is flagged as an install run.
        /// </summary>
        private bool _isInstall = false;

        /* PUBLIC FUNCTIONS ******************************/

        public virtual void Init(SPRemoteConfig remoteConfig)
        {
            this.remoteConfig = remoteConfig;

            if (this.remoteConfig.performanceFPSReportingEnabled) {
                // An existing recorder is reused, so calling `Init` twice does not stack a second
                // component.
                this.fpsRecorder = gameObject.GetComponent<FPSRecorder>();
				if (this.fpsRecorder == null) {
                	this.fpsRecorder = gameObject.AddComponent<FPSRecorder>();
				}
                this.fpsRecorder.Init(this.remoteConfig.performanceFPSReportingInterval);
            }
        }

        // Track time to install and launch the application
        public void StartInstallTimer(bool forceReset = false)
        {
            if(installTimeStopwatch.HasValue)
            {
                SPLogger.LogWarning("The Install Timer is already running.  Please call StopInstallTimer() before calling StartInstallTimer().");
                return;
            }

            // The flag written by `StopInstallTimer` blocks new measurements on later launches
            // unless `forceReset` is true.
            if (PlayerPrefs.HasKey(INSTALL_TIME_KEY) && forceReset == false) {
                SPLogger.LogWarning("The Install time has already been recorded.  Please run StartInstallTimer(true) if you need to record a new install time.");
                return;
            }

            // Clearing the accumulator here means pauses that happened before the start are not
            // subtracted.
            this.installTimePaused = 0f;
            this.installTimeStopwatch = Time.realtimeSinceStartup;
            this._isInstall = true;
        }

        public void StopInstallTimer()
        {
            if(!installTimeStopwatch.HasValue)
            {
                SPLogger.LogWarning("The Install Timer is not running, please call StartInstallTimer() before calling StopInstallTimer().");
                return;
            }

            // Example: started at 2.0 s, stopped at 12.5 s, 3.0 s paused, so 7.5 s is reported.
            float totalTime = Time.realtimeSinceStartup - this.installTimeStopwatch.Value - this.installTimePaused;
            Cymetec.AnalyticsService.Instance.TrackInstallTime(totalTime);

            PlayerPrefs.SetInt(INSTALL_TIME_KEY, 1);

            this.installTimeStopwatch = null;
            this.installTimePaused = 0f;
        }

        public void StartStartupTimer()
        {
            if (this.phaseTimeStopwatch.HasValue || this.totalTimeStopwatch.HasValue) {
                SPLogger.LogWarning("The Startup Timer is already running.  Please call StopStartupTimer() before calling StartStartupTimer().");
                return;
            }

            float startTime = Time.realtimeSinceStartup;
            this.phaseTimeStopwatch = startTime;
            this.totalTimeStopwatch = startTime;

            startupTimePaused = 0f;
            phaseTimePaused = 0f;

            // The "START" event always carries zero phase and total time.
            Cymetec.AnalyticsService.Instance.TrackStartupTimingEvent("START", 0f, 0f, this._isInstall);
        }

        public void StopStartupTimer()
        {
            if (!this.phaseTimeStopwatch.HasValue || !this.totalTimeStopwatch.HasValue) {
                SPLogger.LogWarning("The Startup Timer is not running.  Please call StartStartupTimer() before calling StopStartupTimer().");
                return;
            }

            float stopTime = Time.realtimeSinceStartup;
            // Example: started at 1.0 s, stopped at 9.0 s, 2.0 s paused, so 6.0 s is reported.
            float phaseTime = stopTime - this.phaseTimeStopwatch.Value - this.phaseTimePaused;
            float totalTime = stopTime - this.totalTimeStopwatch.Value - this.startupTimePaused;

            Cymetec.AnalyticsService.Instance.TrackStartupTimingEvent("END", phaseTime, totalTime, this._isInstall);

            this.phaseTimeStopwatch = null;
            this.totalTimeStopwatch = null;

            startupTimePaused = 0f;
            phaseTimePaused = 0f;
        }

        public void TrackStartupEvent(string label)
        {
            if (!this.phaseTimeStopwatch.HasValue || !this.totalTimeStopwatch.HasValue) {
                SPLogger.LogWarning("The Startup Timer is not running.  Please call StartStartupTimer() before calling TrackStartupEvent().");
                return;
            }

            float stopTime = Time.realtimeSinceStartup;
           // Same calculation as in `StopStartupTimer`, but the total clock keeps running
           // afterwards.
           float phaseTime = stopTime - this.phaseTimeStopwatch.Value - this.phaseTimePaused;
            float totalTime = stopTime - this.totalTimeStopwatch.Value - this.startupTimePaused;

            Cymetec.AnalyticsService.Instance.TrackStartupTimingEvent(label, phaseTime, totalTime, this._isInstall);

            // Restarting only the phase clock makes the next event's phase time relative to this
            // milestone. Example: start at 1.0, event A at 4.0 reports phase 3.0 and total 3.0,
            // then event B at 6.5 reports phase 2.5 and total 5.5.
            this.phaseTimeStopwatch = stopTime;
            phaseTimePaused = 0f;
        }

        /* PRIVATE FUNCTIONS *****************************/
        void OnApplicationPause(bool pauseStatus)
        {
            // Unity passes true when the app is backgrounded and false when it resumes.
            if (pauseStatus == true) {
                pauseStartTime = Time.realtimeSinceStartup;
            } else {
                float pauseEndTime = Time.realtimeSinceStartup;

                // The same pause length goes into all three accumulators whether or not each timer
                // is running; each start method zeroes its own accumulator, so only pauses after a
                // start count.
                startupTimePaused += pauseEndTime - pauseStartTime;
                installTimePaused += pauseEndTime - pauseStartTime;
                phaseTimePaused += pauseEndTime - pauseStartTime;
            }
        }
    }
}
