using System;
using System.Collections.Generic;

public enum StackCountType
{
  None                  = 0,
  Button_Most_Frequent  = 1 << 0,
  Button_Most_Recent    = 1 << 1,
  Button_Discount       = 1 << 2,
  Button_Reward         = 1 << 3,
  IAP_Most_Frequent     = 1 << 4,
  IAP_Most_Recent       = 1 << 5,
  IAP_Discount          = 1 << 6,
  IAP_Reward            = 1 << 7,
  Stack_Roster          = 1 << 8,
  Stack_AllianceChat    = 1 << 9,
  Stack_AllianceHelp    = 1 << 10,
  Stack_DailyBag        = 1 << 11,
  Stack_DailyGacha      = 1 << 12,
  stack_GlobalChat      = 1 << 13,
  stack_FactionFeudChat = 1 << 14,
}

public class StackCountManager : Singleton< StackCountManager >
{
  /*
   * NOTE: To add new stack count, just go to StackCountType enum,
   *       and add new enum with value of next left shift number. Ex. 1<<8, 1<<9, 1<<10, 1<<11, etc...
   *       StackCountType are used as flags. So each offer button or iap button will have the flag of the
   *       corresponding offer that is currently showing.
   */

  int[] StackCounts = new int[Enum.GetValues(typeof(StackCountType)).Length];

  Dictionary<int, Action<int> > OnStackCountChangedEvents = new Dictionary<int, Action<int> >();

  /// <summary>
  /// Returns the position of the highest set bit, so 1 &lt;&lt; 5 (32) gives 5 and both 0 and 1
  /// give 0. For a combined mask only the highest bit counts.
  /// </summary>
  private static int GetIndex(StackCountType type)
  {
    int value = (int)type;
    int index = 0;
    while ((value = value >> 1) > 0)
    {
      index++;
    }
    return index;
  }

  public int Get(StackCountType type)
  {
    return StackCounts[GetIndex(type)];
  }

  // summate stack count of each enabled type
  public int Get(int types)
  {
    int count = 0;
    foreach(StackCountType type in Enum.GetValues(typeof(StackCountType)))
    {
      if( ((int)type & types) > 0 )
        count += Get(type);
    }
    return count;
  }

  public void Set(StackCountType type, int newCount)
  {
    // Listeners hear only real changes; setting the same value dispatches nothing.
    if( Get(type) == newCount )
      return;

    StackCounts[GetIndex(type)] = newCount;
    DispatchChangedEvent( type );
  }

  public void Increment(StackCountType type, int delta = 1)
  {
    // Unlike Set, this always dispatches, even when delta is 0.
    StackCounts[GetIndex(type)] += delta;
    DispatchChangedEvent( type );
  }

  private void DispatchChangedEvent(StackCountType changedType)
  {
    int typesFlags = (int) changedType;
    foreach (var entry in OnStackCountChangedEvents)
    {
      // A subscriber keyed by a mask fires when any of its bits changes, and it gets the summed
      // count of its whole mask.
      if( null != entry.Value && false != ((entry.Key & typesFlags) > 0))
        entry.Value.Invoke( Get(entry.Key) );
    }
  }

  public void SubscribeToChanged(StackCountType type, Action<int> callback)
  {
    SubscribeToChanged( (int)type, callback );
  }

  // Currently "StackEvent"es are created for each group, make it have the same callback.
  // So if you are subscribing using different types entry, but belongs to the same group,
  // the results are unpredictable
  public void SubscribeToChanged(int types, Action<int> callback)
  {
    if( OnStackCountChangedEvents.ContainsKey( types ) )
      OnStackCountChangedEvents[types] += callback;
    else
      OnStackCountChangedEvents.Add( types, callback );

    // New subscribers get the current total at once instead of waiting for the first change.
    callback( Get(types) );
  }

  public void UnsubscribeFromChanged(StackCountType type, Action<int> callback)
  {
    UnsubscribeFromChanged( (int)type, callback );
  }

  public void UnsubscribeFromChanged(int types, Action<int> callback)
  {
    // An unknown mask is ignored. The entry stays even when its delegate drops to null, which is
    // why dispatch checks for null.
    if( OnStackCountChangedEvents.ContainsKey( types ) )
      OnStackCountChangedEvents[types] -= callback;
  }
}
