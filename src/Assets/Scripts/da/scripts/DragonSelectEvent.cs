using ClientSDK.Utils;
using System;

/// <summary>
/// Dragon select event.
/// </summary>
public class DragonSelectEvent {

	public DragonSelectEvent(DragonSelectEventType type, int currentSelectedIndex){
		Type = type;
		SelectedIndex = currentSelectedIndex;
	}

    /// <summary>
    /// Dragon Select event handler class to allow customizations based on whats going on in Home screen selections
    /// </summary>
    public static event DragonSelectEventHandler OnDragonSelectEvent;

    /// <summary>
    /// The event type - see DragonSelectEventType
    /// </summary>
    /// <value>The type.</value>
	public DragonSelectEventType Type { get; private set; }
    /// <summary>
    /// Sets the selected index of the CarouselUI(Old) or TeamComposer(New)
    /// </summary>
    /// <value>The index of the selected.</value>
	public int SelectedIndex { get; private set; }

	/// <summary>
	/// The event is static, so handlers stay subscribed until removed. The null check skips raising
	/// the event when nobody has subscribed.
	/// </summary>
	public static void FireEvent(DragonSelectEvent e) {
		if(OnDragonSelectEvent != null) {
			OnDragonSelectEvent(e);
		}
	}
}
