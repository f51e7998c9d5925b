using System.Collections.Generic;

/// <summary>
/// The part of Analytics that queues a tracked event: its properties, with the persistent ones (bootup, session, account...)
/// as they stand now when asked for; Flush sends the queue on.
/// </summary>
public partial class Analytics
{
	public static void Track(string eventName, Dictionary<string, object> properties, bool includePersistentProps = false)
	{
		Dictionary<string, object> props = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties);
		if(includePersistentProps)
		{
			foreach(KeyValuePair<string, object> prop in _persistentProps)
			{
				if(!props.ContainsKey(prop.Key))
				{
					props[prop.Key] = prop.Value;
				}
			}
		}
		EnqueueEvent(eventName, props, includePersistentProps);
	}
}
