/*
 * A message-bus service holding 100 numbered protocol slots, kept as a JSON array in slots.txt
 * under the given path. Slots are addressed by a 1-based order, and order n sits at index n - 1.
 * The constructor fills default slots and then lets the file replace them. StoreSlot, ReadSlot and
 * ReadSlots answer bus commands. StoreSlot also republishes the whole array as TextData and the
 * changed slot as SlotChange.
 */
using System;
using System.IO;

using Newtonsoft.Json;

using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;

using SOLRENEX.Welravik.Common;

namespace SOLRENEX.Welravik.Server.Services.ProtocolManager
{
    public class ProtocolStorage : Service
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(ProtocolStorage));

        public static readonly string TypeID = "protocol-storage";

        private const int SLOT_COUNT = 100;
        private const string SLOT_FILE = "slots.txt";

        private string path;

        private ProtocolStorageConfig cfg;
        /// <summary>
        /// Can be replaced wholesale by the loaded file, so the slot count afterwards follows the
        /// file rather than SLOT_COUNT.
        /// </summary>
        private ProtocolSlot[] Data;

        /// <summary>
        /// Carries the JSON of the slot written most recently through StoreSlot.
        /// </summary>
        private TextProp SlotChange = new TextProp("SlotChange", string.Empty);
        /// <summary>
        /// Carries the JSON of the whole slot array.
        /// </summary>
        private TextProp TextData = new TextProp("TextData", string.Empty);

        public ProtocolStorage(PoolService pool, ProtocolStorageConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            this.path = path;

            this.pool = pool;
            this.cfg = cfg;
            Data = new ProtocolSlot[SLOT_COUNT];
            for (int i = 0; i < SLOT_COUNT; i++) {
                // Default slots have Order 1 through 100 with no other data, matching their
                // 1-based positions.
                Data[i] = new ProtocolSlot { Order = (i + 1) };
            }

            LoadFromFile();
            
            // Published only after loading, so the first model value reflects the file's contents.
            TextData.SetModel(JsonConvert.SerializeObject(Data));

            Insert(SlotChange, true);
            Insert(TextData, true);
        }

        /// <summary>
        /// Example: order 1 returns Data[0] and order 100 returns Data[99]. Order 0 or 101 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ProtocolSlot this[int order] { get { CheckOrder(order); return Data[order - 1]; } }

        public void Store(ProtocolSlot slot)
        {
            if (slot == null) {
                throw new ArgumentNullException("slot");
            }
            CheckOrder(slot.Order);
            // Placed by its own Order, so storing a slot with Order 5 replaces whatever was in
            // position 5. The whole array is then rewritten to disk.
            Data[slot.Order - 1] = slot;
            StoreToFile();
        }

        public void Erasse(int order)
        {
            CheckOrder(order);
            // Clearing keeps the Order so that the position still identifies itself.
            Data[order - 1] = new ProtocolSlot { Order = order };
            StoreToFile();
        }

        private void CheckOrder(int order)
        {
            // Checks against the current array length, which after a load is the length of the
            // file's array.
            if (order < 1 || order > Data.Length) {
                throw new ArgumentOutOfRangeException("order", order, "Slot order out of range");
            }
        }

        public int SlotCount()
        {
            return Data.Length;
        }

        public override void Execute(Message msg)
        {
            switch (msg.Command)
            {
                case ProtocolStorageCommand.StoreSlot:
                    StoreSlot(msg);
                    break;
                case ProtocolStorageCommand.ReadSlot:
                    ReadSlot(msg);
                    break;
                case ProtocolStorageCommand.ReadSlots:
                    ReadSlots(msg);
                    break;
                default:
                    base.Execute(msg);
                    break;
            }
        }

        private void ReadSlots(Message msg)
        {
            var str = JsonConvert.SerializeObject(Data);
            var resp = MessageBuilder.Create(msg, ErrorCode.OK, str);
            Send(resp);
        }

        private void ReadSlot(Message msg)
        {
            var order = msg.GetArgument<int>(0);
            // An order out of range throws from the indexer before any response is sent.
            var str = JsonConvert.SerializeObject(this[order]);
            var resp = MessageBuilder.Create(msg, ErrorCode.OK, str);
            Send(resp);
        }
        
        /// <summary>
        /// The file is written before the response and the model updates. If the write throws, the
        /// caller gets no OK and neither published property changes.
        /// </summary>
        private void StoreSlot(Message msg)
        {
            var str = msg.GetArgument<string>(0);
            var slot = JsonConvert.DeserializeObject<ProtocolSlot>(str);
            if (slot == null) {
                // Deserialization returns null for an empty or "null" payload, and this is
                // rejected here rather than stored.
                throw new ArgumentException("Slot data is empty");
            }
            CheckOrder(slot.Order);

            Store(slot);
            Message resp = MessageBuilder.Create(msg, ErrorCode.OK);
            Send(resp);
            TextData.SetModel(JsonConvert.SerializeObject(Data));
            SlotChange.SetModel(JsonConvert.SerializeObject(slot));
        }

        private void StoreToFile()
        {
            string file = Path.Combine(path, SLOT_FILE);
            // The file is written indented, and it holds the same array that ReadSlots sends
            // compactly.
            var str = JsonConvert.SerializeObject(Data, Formatting.Indented);
            File.WriteAllText(file, str);
        }

        private void LoadFromFile()
        {
            try {
                string file = Path.Combine(path, SLOT_FILE);
                // With no file, the default slots built in the constructor stay in place.
                if (File.Exists(file)) {
                    var str = File.ReadAllText(file);
                    Data = JsonConvert.DeserializeObject<ProtocolSlot[]>(str);
                }
            }
            catch(Exception e) {
                logger.Error("LoadFromFile: {0}", e.Message);
                path = null; // a file that can't be read is not overwritten: storing fails
            }
        }
    }
}
