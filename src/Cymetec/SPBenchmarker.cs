/*
 * Provides one shared instance, created when the class is first used and reached through Instance;
 * the private constructor keeps other code from creating more.
 */
using System;
using UnityEngine;

namespace Cymetec
{
    public class SPBenchmarker
    {
        private static SPBenchmarker instance = new SPBenchmarker();
        private DateTime startTime;
        private DateTime previousMilestoneTime;
        private String previousMilestoneName;

        private SPBenchmarker()
        {
        }

        public static SPBenchmarker Instance
        {
            get { return instance; }
        }

        public void MarkMilestone(string name)
        {
        }
    }
}
