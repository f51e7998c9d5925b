using UnityEngine;

/// <summary>
/// A message of the day message.
/// </summary>
public interface IMessage
{

	//Properties------------------------------------------

	/// <summary>
	/// Id.
	/// </summary>
	string Id { get; }
	
	/// <summary>
	/// The message's title.
	/// </summary>
	string Title { get; }
	
	/// <summary>
	/// The message's body.
	/// </summary>
	string Message { get; }
	
	/// <summary>
	/// Icon to include along side the message.
	/// </summary>
	string Icon { get; }
	
	
	//Public methods---------------------------------------
	
	/// <summary>
	/// Process the message. Returns true if processed successfully and false if not finished processing.
	/// </summary>
	/// <returns> True if process was successfully complete and false if not. </returns>
	bool Process();
	
	/// <summary>
	/// Delete the message from the MessageService.
	/// </summary>
	void Delete();

}
