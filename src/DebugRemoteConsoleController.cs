/*
 * Holds console input and output widgets plus one static response string shared by every instance.
 * SetDebugConsoleResponse stores its argument, turning null into an empty string, and Response
 * reads it back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DebugRemoteConsoleController : MonoBehaviour
{
    public InputField consoleInput;
    public Text consoleOut;
    public bool factionFeudMode = false;

    private static String response;

    public static string Response
    {
        get { return response; }
    }

    public static void SetDebugConsoleResponse(string inResponse = null)
    {
        if (inResponse == null)
        {
            inResponse = string.Empty;
        }

        response = inResponse;
    }

    void Awake()
    {
    }
}
