using UnityEngine;

//Default mode for any tab control is "Stats", so initially it'll show "stats" tab
public enum CustomTabMode{ Stats,Moves,Train,None};
