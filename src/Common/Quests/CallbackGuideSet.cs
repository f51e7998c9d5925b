using System.Collections.Generic;

/**
 Used to structure the guiding actions that should be performed when a specified
 callback event occurs.
 */
public class CallbackGuideSet
{
    /// <summary>
    /// Compared with a basic dialog's callback id; the first set with an equal id runs.
    /// </summary>
    public string CallbackId { get; set; }
	public Dictionary<string, Dictionary<string, object>> Guides { get; set; }
}
