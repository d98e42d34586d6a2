/*
 * Holds one row of gem-modifier spawn settings read from a dictionary by short keys. Every value
 * except the modifier strength is kept as the string it was loaded as, and the ID is taken from
 * the QuestID key.
 */
using UnityEngine;

using System.Collections.Generic;

public class GemModSpawnData : ILoadableData
{
    #region ILoataboData
    private string _ID;
    private string _GemModifierID;
    private string _InitialGemModPerc;
    private string _NewGemModPerc;
    private string _ConvertGemInterval;
    private string _ConvertGemCount;
    private int _GemModStrength;
    private string _ColorToMod;


    public string ID
    {
        get { return _ID; }
    }
    public string GemModifierID
    {
        get { return _GemModifierID; }
    }
    public string InitialGemModPerc
    {
        get { return _InitialGemModPerc; }
    }
    public string NewGemModPerc
    {
        get { return _NewGemModPerc; }
    }
    public string ConvertGemInterval
    {
        get { return _ConvertGemInterval; }
    }
    public string ConvertGemCount
    {
        get { return _ConvertGemCount; }
    }
    public int GemModStrength
    {
        get { return _GemModStrength; }
    }
    public string ColorToMod
    {
        get { return _ColorToMod; }
    }
    /// <summary>
    /// Each string field is filled by TryLoadString from its own key. Only the strength is
    /// converted to an int, and only when its key exists.
    /// </summary>
    public void Populate(Dictionary<string, object> dict)
    {
        _ID = TFUtils.TryLoadString(dict, "QuestID");
        _GemModifierID = TFUtils.TryLoadString(dict, "a1");
        _InitialGemModPerc = TFUtils.TryLoadString(dict, "b1");
        _NewGemModPerc = TFUtils.TryLoadString(dict, "c1");
        _ConvertGemInterval = TFUtils.TryLoadString(dict, "d1");
        _ConvertGemCount = TFUtils.TryLoadString(dict, "d2");

        if (dict.ContainsKey("d3"))
        {
            _GemModStrength = TFUtils.LoadInt(dict, "d3");
        }
        else
        {
            // -1 means the d3 key was absent, which keeps it apart from a loaded value of 0.
            _GemModStrength = -1;
        }
        
        _ColorToMod = TFUtils.TryLoadString(dict, "f1");
    }

    #endregion
}
