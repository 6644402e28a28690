/*
 * Filters the plugin's console output by one level shared by the whole process. A message reaches
 * Unity's log only when its level ranks at or above the chosen one, and NONE silences everything.
 */
using UnityEngine;

public class GPCLogs {
    public enum LogLevel {
        NONE,
        ALL_EVENTS,
        SOME_EVENTS,
        FEW_EVENTS
    }
    private static GPCLogs.LogLevel levelToDisplay = GPCLogs.LogLevel.SOME_EVENTS;
		    public static void SetLevel(GPCLogs.LogLevel newLevel)
		    {
				    GPCLogs.levelToDisplay = newLevel;
		    }
    internal static void Log(string log, GPCLogs.LogLevel eventLevel)
    {
	    if (GPCLogs.levelToDisplay == GPCLogs.LogLevel.NONE)
	    {
		    return;
	    }
	    // Levels compare by enum order, NONE 0 up to FEW_EVENTS 3. With the default SOME_EVENTS,
	    // an ALL_EVENTS message (1 < 2) is dropped, while SOME_EVENTS and FEW_EVENTS messages
	    // pass.
	    if (eventLevel < GPCLogs.levelToDisplay)
	    {
		    return;
	    }
	    UnityEngine.Debug.Log(log);
    }
    internal static void LogWarning(string log)
    {
	    if (GPCLogs.levelToDisplay == GPCLogs.LogLevel.NONE)
	    {
		    return;
	    }
	    Debug.LogWarning(log);
    }
    internal static void LogError(string log)
    {
	    if (GPCLogs.levelToDisplay == GPCLogs.LogLevel.NONE)
	    {
		    return;
	    }
	    Debug.LogError(log);
    }
}
