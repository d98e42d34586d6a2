/*
 * Samples the frame rate every Update and keeps a running count, minimum, maximum, mean and sum of
 * squared deviations using the online (Welford) update. On the first Update after sixty real-time
 * seconds have passed since a period's first sample, RecordAndReset sends these statistics with
 * the current level name to the analytics manager. The statistics are then cleared for a new
 * period.
 */
using UnityEngine;

public class FPSRecorder : Singleton<FPSRecorder>
{
    private const float kPeriodLength = 60f;

    private int   m_n;       // Count
    private float m_high;    // Max
    private float m_low;     // Min
    private float m_oldM;    // Mean
    private float m_newM;
    private float m_oldS;    // Var
    private float m_newS;

    private float m_periodEnd;

    public FPSRecorder()
    {
        Reset();
    }

    private void Reset()
    {
        m_n        = 0;
        m_high     = 0f;
        m_low      = float.MaxValue;
        m_oldM     = 0f;
        m_newM     = 0f;
        m_oldS     = 0f;
        m_newS     = 0f;
        // MaxValue keeps a period from ending until the first sample sets its real end time.
        m_periodEnd = float.MaxValue;
    }

    public void RecordAndReset()
    {
        if (m_n > 1)
        {
            // The standard deviation divides by n-1, so at least two samples are needed.
            Singleton<WPAnalyticsManager>.Instance.TrackFramerate(LORNETIASingleton<LORNETIASceneManager>.Instance.CurrentLevelName, m_newM, m_low, m_high, m_n, Mathf.Sqrt(m_newS / (m_n - 1)));
            Reset();
        }
    }

    public void Update()
    {
        float dt = Time.deltaTime;
        // Skipping non-positive deltas avoids dividing by zero.
        if (dt <= 0f) return;

        float fps = 1f / dt;
        float now = Time.realtimeSinceStartup;

        // Accumulate Samples

        m_n++;

        if (m_high < fps) m_high = fps;
        if (m_low  > fps) m_low  = fps;

        if (m_n == 1)
        {
            m_oldM = m_newM = fps;
            m_oldS = 0f;

            m_periodEnd = now + kPeriodLength;
        }
        else
        {
            // For samples 60 then 30, the mean becomes 60+(30-60)/2=45 and S becomes
            // 0+(-30)(-15)=450, giving a deviation of sqrt(450/1), about 21.2.
            m_newM = m_oldM + (fps - m_oldM)/m_n;
            m_newS = m_oldS + ( (fps - m_oldM) * (fps-m_newM) );
            m_oldM = m_newM;
            m_oldS = m_newS;
        }

        if (now > m_periodEnd)
        {
            RecordAndReset();
        }
    }

}
