/*
 * Measures frame rate over repeating periods of real time and reports each period as a
 * "sys.framerate" custom event. Update turns each frame's delta time into an fps sample and folds
 * it into a running low, high, mean and sum of squared deviations. Once real time passes the end
 * set by a period's first sample, RecordAndReset sends these with the scene name, and Reset clears
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cymetec
{
    public class FPSRecorder : MonoBehaviour
    {
        private int m_n;
        private float m_high;
        private float m_low;
        private float m_oldM;
        private float m_newM;
        private float m_oldS;
        private float m_newS;
        private float m_periodEnd;
        /// <summary>
        /// Period length in seconds of real time since startup; Init replaces the default of 60.
        /// </summary>
        private float m_periodLength = 60.0f;

        public FPSRecorder()
        {
            Reset();
        }

        public void Init(float _sampling_period)
        {
            m_periodLength = _sampling_period;
            Reset();
        }

        private void Reset()
        {
            m_n = 0;
            m_high = 0.0f;
            m_low = float.MaxValue;
            m_oldM = 0.0f;
            m_newM = 0.0f;
            m_oldS = 0.0f;
            m_newS = 0.0f;
            // MaxValue keeps the period check in Update from firing until the next first sample
            // sets a real end.
            m_periodEnd = float.MaxValue;
        }

        public void RecordAndReset(string _scene_name)
        {
            // Needs two samples because the deviation divides by n - 1; with fewer, nothing is
            // sent and the counters carry on.
            if (m_n > 1)
            {
                TrackFramerate(_scene_name, m_newM, m_low, m_high, m_n, Mathf.Sqrt(m_newS / (m_n - 1)));
                Reset();
            }
        }

        public void Update()
        {
            // A zero or negative delta would give an infinite or negative fps, so such frames are
            // skipped.
            if (Time.deltaTime <= 0.0f)
            {
                return;
            }

            float fps = 1.0f / Time.deltaTime;
            float lastUpdate = Time.realtimeSinceStartup;

            m_n++;
            if (m_high < fps)
            {
                m_high = fps;
            }
            if (m_low > fps)
            {
                m_low = fps;
            }

            if (m_n == 1)
            {
                m_oldM = m_newM = fps;
                m_oldS = 0.0f;
                m_periodEnd = lastUpdate + m_periodLength;
            }
            else
            {
                // One-pass running mean and variance. For samples 30 then 60, the mean becomes 30
                // + 30/2 = 45 and S becomes 0 + 30 * 15 = 450, so the reported deviation is
                // sqrt(450 / 1), about 21.2.
                m_newM = m_oldM + (fps - m_oldM) / m_n;
                m_newS = m_oldS + (fps - m_oldM) * (fps - m_newM);
                m_oldM = m_newM;
                m_oldS = m_newS;
            }

            if (lastUpdate > m_periodEnd)
            {
                string sceneName = (SceneManager.GetActiveScene()).name;
                RecordAndReset(sceneName);
            }
        }

        private void TrackFramerate(string _scene, float _fps_average, float _fps_low, float _fps_high, int _fps_samples, float _fps_stddev)
        {
            Dictionary<string, object> customParams = new Dictionary<string, object>();
            customParams["scene"] = _scene;
            customParams["fps_average"] = _fps_average;
            customParams["fps_low"] = _fps_low;
            customParams["fps_high"] = _fps_high;
            customParams["fps_samples"] = _fps_samples;
            customParams["fps_stddev"] = _fps_stddev;
            
            customParams["battery_level"] = NativeInfo.GetBatteryLevel();

            CymetecPlatform.Instance.TrackCustomEvent("sys.framerate", customParams);
        }
    }
}
