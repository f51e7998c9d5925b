/*
 * Models a server inbox message and keeps a static cache of the latest fetch. FetchMessages asks
 * the app client for messages, and the callback replaces the cache and raises OnMessagesReceived.
 * GetInboxMessages filters the cache, Delete accepts a message on the server and drops it locally,
 * and Process grants its rewards on the client. JsonFx fills the properties, mapping Id and
 * Message from "_id" and "text".
 */
using ClientSDK.Renrevel;
using System.Collections.Generic;
using System.Linq;

public class ServerMessage : IMessage
{
    #region Constants

    public const string MESSAGE_TYPE_CSR = "communication:csr";

    #endregion

    #region Static Fields

    private static List<ServerMessage> s_messages;

    #endregion

    public static event System.Action<IMessage[]> OnMessagesReceived;

    public static void FetchMessages()
    {
        DragonAcademyController.AppClient.GetMessages(OnMessagesReturned);
    }

    private static void OnMessagesReturned(ApplicationClient<ServerMessage, Account, FriendData>.Responses.GetMessagesResponse response)
    {
        // A null response or message list leaves an empty list rather than null, so later reads
        // find a list.
        if (response == null || response.Messages == null)
        {
            s_messages = new List<ServerMessage>();
        }
        else
        {
            s_messages = response.Messages.ToList();
        }

        if (OnMessagesReceived != null)
        {
            // Subscribers get an array copy, so changing it does not alter the cache.
            OnMessagesReceived(s_messages.ToArray());
        }
    }

    public static ServerMessage[] GetInboxMessages()
    {
        if (s_messages == null)
        {
            // Before the first fetch completes, callers get an empty array.
            return new ServerMessage[0];
        }

        return s_messages.Where(x => x.Type == MESSAGE_TYPE_CSR).ToArray();
    }

    //Properties
    [JsonFx.Json.JsonName("_id")]
    public string Id { get; private set; }
    public string Type { get; private set; }
    /// <summary>
    /// Returns "CSR" for CSR messages and an empty string for every other type; Title follows the
    /// same pattern.
    /// </summary>
    public string Icon
    {
        get
        {
            string result = string.Empty;
            switch (this.Type)
            {
                case MESSAGE_TYPE_CSR:
                    result = "CSR";
                    break;
            }

            return result;
        }
    }

    [JsonFx.Json.JsonName("text")]
    public string Message { get; private set; }
    public string Title
    {
        get
        {
            string result = string.Empty;
            switch (this.Type)
            {
                case MESSAGE_TYPE_CSR:
                    result = "Customer Service";
                    break;
            }

            return result;
        }
    }

    //Actions
    public void Delete()
    {
        DragonAcademyController.AppClient.AcceptMessage(this);
        // Removes every cached entry sharing this Id, including duplicates.
        s_messages.RemoveAll(x => x.Id == this.Id);
    }

    public bool Process()
    {
        if (this.Data != null && this.Data.Rewards != null)
        {
            foreach(var reward in this.Data.Rewards)
            {
                int result;
                bool isNumeric = int.TryParse(reward.ProductId, out result);
                // A ProductId that is not an integer, or not a defined ProductId value, is skipped
                // without error.
                if (isNumeric && System.Enum.IsDefined(typeof(ProductId), result))
                {
                    var productEnum = (ProductId)System.Enum.Parse(typeof(ProductId), reward.ProductId);
                    // The product is granted once per unit, so Quantity 3 gives three calls and
                    // zero or a negative quantity gives none.
                    for (int i = 0; i < reward.Quantity; ++i)
                    {
                        ProductPurchaser.RewardProductOnClient(Product.GetProduct(productEnum));
                    }
                }
            }          
        }

        // Returns true whether or not any reward was granted.
        return true;
    }

    //Data
    public ServerMessageData Data { get; private set; }

    public class ServerMessageData
    {
        public ServerMessageReward[] Rewards;
    }

    public class ServerMessageReward
    {
        public int Quantity;
        public string ProductId;
    }
}
