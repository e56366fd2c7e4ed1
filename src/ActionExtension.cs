/*
 * Calls the delegate only when it is non-null, so an empty event is skipped.
 */
using System;

public static class ActionExtension
{
	public static void SafeInvoke(this Action action)
	{
		if (action != null)
			action();
	}

	public static void SafeInvoke<T>(this Action<T> action, T argument)
	{
		if (action != null)
			action(argument);
	}
}
