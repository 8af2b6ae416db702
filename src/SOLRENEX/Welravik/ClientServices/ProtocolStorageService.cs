/*
 * Gives a local view of protocol slots that are stored by a remote "protocol-storage" service.
 * Store, Read and ReadSlots send synchronous queries, and any reply that is not OK becomes an
 * exception. Two text properties carry pushed JSON: one holds a single changed slot and is
 * forwarded to OnSlotChange, the other holds the whole array and replaces the Data cache. The
 * indexer, SlotCount and the enumerators read only that cache.
 */
using Newtonsoft.Json;
using SOLRENEX.Welravik.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Welravik.ClientServices
{
    public class ProtocolStorageService : Service, IProtocolStorage
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(ProtocolStorageService));

        TextProp TextSlotChange;
        TextProp TextData;
        /// <summary>
        /// Cache of all slots. It stays null until ReadSlots returns or a TextData change arrives,
        /// and the members that read it do not check for null.
        /// </summary>
        ProtocolSlot[] Data;

        public event SlotChangeEvent OnSlotChange;


        public ProtocolStorageService(IChannel<Message> channel, string name)
                : base(channel, name, "protocol-storage")
        {
            TextSlotChange = new TextProp(this, "SlotChange");
            TextData = new TextProp(this, "TextData");

            TextData.OnChange += TextData_OnChange;
            TextSlotChange.OnChange += SlotChange_OnChange;            
        }
        private void SlotChange_OnChange(Property prop)
        {
            // This handler has no try/catch, unlike TextData_OnChange, so a deserialization
            // exception is thrown out of it.
            ProtocolSlot slot = JsonConvert.DeserializeObject<ProtocolSlot>((string)prop.Get());
            if(OnSlotChange != null)
            {
                OnSlotChange.Invoke(slot);
            }
        }

        public IEnumerator<ProtocolSlot> GetEnumerator()
        {
            return Data.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        public ProtocolSlot this[int order]
        {
            get
            {
                // Order is 1-based: order 1 reads Data[0], and order 0 asks for index -1, which
                // throws IndexOutOfRangeException.
                return Data[order-1];
            }
        }

        public void Store(ProtocolSlot slot)
        {
            string SlotStr = JsonConvert.SerializeObject(slot);

            // The slot is sent as JSON; the local cache changes only later, through TextData or
            // ReadSlots.
            Message query = MessageBuilder.CreateQuery(ServiceID, ChannelID, ProtocolStorageCommand.StoreSlot, SlotStr);
            Message response = Query(query);

            if (response.Error != ErrorCode.OK)
            {
                throw new Exception($"Store slot fail: {(string)response.Payload[0]}");
            }
        }

        public ProtocolSlot Read(int order)
        {            
            Message query = MessageBuilder.CreateQuery(ServiceID, ChannelID, ProtocolStorageCommand.ReadSlot, order);
            Message response = Query(query);

            if (response.Error != ErrorCode.OK)
            {
                throw new Exception($"Read slot fail: {(string)response.Payload[0]}");
            }

            // Returns one slot taken from the reply and leaves Data untouched.
            return JsonConvert.DeserializeObject<ProtocolSlot>((string)response.Payload[0]);
        }

        public ProtocolSlot[] ReadSlots()
        {
            Message query = MessageBuilder.CreateQuery(ServiceID, ChannelID, ProtocolStorageCommand.ReadSlots);
            Message response = Query(query);

            if (response.Error != ErrorCode.OK)
            {
                throw new Exception($"Read slots fail: {(string)response.Payload[0]}");
            }

            ProtocolSlot[] slots = JsonConvert.DeserializeObject<ProtocolSlot[]>((string)response.Payload[0]);
            // Replaces the cache with the server's full array.
            Data = slots;
            return slots;
        }

        public void Erase(int order)
        {
            // Erases a slot by storing a fresh ProtocolSlot whose only field set here is Order.
            ProtocolSlot slot = new ProtocolSlot();
            slot.Order = order;
            Store(slot);
        }

        public int SlotCount()
        {
            return Data.Length;
        }


        void TextData_OnChange(Property prop)
        {
            try
            {
                string text = (string)prop.Get();
                // When the JSON is bad, the error is logged and the previous Data stays in place.
                Data = JsonConvert.DeserializeObject<ProtocolSlot[]>(text);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }


        }
    }
}
