/*
 * Holds one boost: its display fields, enum kinds and two result values are copied from a
 * BoostData entry, and only its ID and start and end times are written to a save dictionary.
 * Loading reads those three back, then searches the boost data for the same ID and refills the
 * rest from it while keeping the loaded times.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


[System.Serializable]
public class BoostItem
{
    public string ID;
    public string name;
    public Boost_Duration_Type duration_type;
    public Boost_Event_Type event_type;
    public Boost_Bonus_Types bonus_type;
    public object value1; // GemType, GemModifier, Int/Float
    public object value2;
    public string logo;
    public string description;
    public int duration;
    public DateTime start;
    public DateTime end;

    public string groupID;
    public string boostGroup;

    public BoostItem() { }

    public BoostItem(BoostData data)
    {
        RegisterData(data);
    }

    public BoostItem(Dictionary<string, object> dict)
    {
        Deserialize(dict);
    }

    public void RegisterData(BoostData data)
    {
        ID = data.ID;
        name = data.Name;
        value1 = ParseValData(data.BoostResultValue1);
        value2 = ParseValData(data.BoostResultValue2);
        // Every boost gets this same fixed logo path.
        logo = "UI/ErasAndStables/UI_GroupLogo_Link_Gen";
        description = data.Description;
        duration = data.Duration;
        start = data.StartTime;
        end = data.EndTime;
        groupID = data.WrestlerGroupID;
        boostGroup = data.BoostType;

        // Each enum field changes only when its data string exactly names a defined member;
        // otherwise it keeps its previous value, the default on a fresh item.
        if(Enum.IsDefined(typeof(Boost_Bonus_Types), data.BoostResultType))
        {
            bonus_type = (Boost_Bonus_Types)Enum.Parse(typeof(Boost_Bonus_Types), data.BoostResultType);
        }

        if (Enum.IsDefined(typeof(Boost_Event_Type), data.EventAffected))
        {
            event_type = (Boost_Event_Type)Enum.Parse(typeof(Boost_Event_Type), data.EventAffected);
        }

        if (Enum.IsDefined(typeof(Boost_Duration_Type), data.DurationType))
        {
            duration_type = (Boost_Duration_Type)Enum.Parse(typeof(Boost_Duration_Type), data.DurationType);
        }
    }

    /// <summary>
    /// Tries, in order, an integer, then names in GemType, GemModifier, AffectedPlayer and
    /// GemSelectionType, and falls back to the raw string; a name defined in more than one of these
    /// enums resolves to the first. For example "12" gives the int 12, while "1.5" stays a string.
    /// </summary>
    public static object ParseValData(string input)
    {
        object returnValue = 0;
        int resultInt = 0;
        if(int.TryParse(input, out resultInt))
        {
            returnValue = resultInt;
            return returnValue;
        }
        else if(Enum.IsDefined(typeof(GemType), input))
        {
            return Enum.Parse(typeof(GemType), input);
        }
        else if(Enum.IsDefined(typeof(GemModifier), input))
        {
            return Enum.Parse(typeof(GemModifier), input);
        }
        else if(Enum.IsDefined(typeof(GemModifierData.AffectedPlayer), input))
        {
            return Enum.Parse(typeof(GemModifierData.AffectedPlayer), input);
        }
        else if(Enum.IsDefined(typeof(GemSelectionType), input))
        {
            return Enum.Parse(typeof(GemSelectionType), input);
        }
        else
        {
            return input;
        }
    }

    public void SaveToDict(Dictionary<string, object> dict)
    {
        dict.Add("ID", ID);
        // Start and End are written in this month-first form and read back with DateTime.Parse, so
        // both sides depend on the same culture order. The hour is 12-hour, to go with the AM/PM mark.
        string format = "MM\\/dd\\/yyyy hh:mm:ss tt";
        dict.Add("Start", start.ToString(format));
        dict.Add("End", end.ToString(format));
    }

    public void Deserialize(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        string strInput = TFUtils.LoadString(dict, "Start", string.Empty);
        if (strInput != string.Empty)
        {
            // SpecifyKind only labels the parsed time as UTC without shifting it; an empty or
            // missing value leaves the field unchanged.
            start = DateTime.SpecifyKind(DateTime.Parse(strInput), DateTimeKind.Utc);
        }

        strInput = TFUtils.LoadString(dict, "End", string.Empty);
        if (strInput != string.Empty)
        {
            end = DateTime.SpecifyKind(DateTime.Parse(strInput), DateTimeKind.Utc);
        }
        BoostData data = null;
        // Only ID and times are saved; everything else, the three enum types among it, is
        // refilled from the matching game-data entry. With no match, those stay at defaults.
        for (int i = 0; i < BoostDataManager.Instance.GetDataCount(); i++)
        {
            // The first entry with a matching ID wins.
            if(BoostDataManager.Instance.GetData(i).ID == ID)
            {
                data = BoostDataManager.Instance.GetData(i);
                // RegisterData overwrites start and end with the data's times, so the loaded ones
                // are kept and put back.
                DateTime savedStart = start, savedEnd = end;
                RegisterData(data);
                start = savedStart;
                end = savedEnd;
                break;
            }
        }
    }

}
