/*
 * Abstract hook that subclasses implement to receive each application log message with its
 * condition, stack trace and log type.
 */
using UnityEngine;

public abstract class BuglyCallback
{
	public abstract void OnApplicationLogCallbackHandler (string condition, string stackTrace, LogType type);
}
