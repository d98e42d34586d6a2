// Job FE5: the notice and badge counters, by type and by groups of types.
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Traces one group subscriber. Subscribing reports the current sum of 2 at once, and raising
    /// global chat by 3 reports 2+3=5. Setting alliance chat to the value it already holds reports
    /// nothing, and so does changing roster, which is outside the group. Get over all three types
    /// sums 2+3+7=12.
    /// </summary>
    public class StackCountTests
    {
        [Fact]
        public void AGroupSubscriberGetsTheSumOfItsTypesOnEachChange()
        {
            using (new GameRun())
            {
                StackCountManager counts = Singleton<StackCountManager>.Instance;
                int chatGroup = (int)(StackCountType.Stack_AllianceChat | StackCountType.stack_GlobalChat);
                var heard = new List<int>();
                counts.Set(StackCountType.Stack_AllianceChat, 2);
                counts.SubscribeToChanged(chatGroup, heard.Add);
                Assert.Equal(new[] { 2 }, heard);

                counts.Increment(StackCountType.stack_GlobalChat, 3);
                counts.Set(StackCountType.Stack_AllianceChat, 2);
                counts.Set(StackCountType.Stack_Roster, 7);
                Assert.Equal(new[] { 2, 5 }, heard);
                Assert.Equal(12, counts.Get(chatGroup | (int)StackCountType.Stack_Roster));

                // Unsubscribing with the same handler stops further reports, so the list stays at
                // two entries.
                counts.UnsubscribeFromChanged(chatGroup, heard.Add);
                counts.Increment(StackCountType.stack_GlobalChat);
                Assert.Equal(2, heard.Count);
            }
        }
    }
}
