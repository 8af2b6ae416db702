/*
 * Fetches a file for a given time from a "df-store" service and returns it as an in-memory stream.
 * GetFile sends one query and passes the reply to GetStream, which unwraps the first payload item
 * if it is a byte array. GetFileAsync runs the same blocking call on a task, and MinDate is a text
 * property created against this service.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Welravik.Common;

namespace SOLRENEX.Welravik.ClientServices
{
    public class DFStoreService : Service
    {
        public TextProp MinDate { get; private set; }

        public DFStoreService(IChannel<Message> channel, string name) : base(channel, name, "df-store")
        {
            MinDate = new TextProp(this, "MinDate");
        }

        public Stream GetFile(DateTime time)
        {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, DFStoreCommand.GetFile, time);
            var rsp = Query(req);
            return GetStream(rsp);
        }

        public delegate void ReadLines(int index, byte[] data);

        /// <summary>
        /// Returns null instead of throwing when the payload is null, empty, or does not start with
        /// a byte array, so GetFile callers must check for null. Payload items after the first are
        /// ignored.
        /// </summary>
        private Stream GetStream(Message message)
        {
            var pm = message.Payload;
            if (pm == null) return null;
            if (pm.Length < 1) return null;
            if (!(pm[0] is byte[])) return null;
            return new MemoryStream((byte[])pm[0]);
        }

        /// <summary>
        /// StartNew runs the blocking GetFile on a thread-pool thread, and any exception from Query
        /// surfaces through the task's Result or Exception.
        /// </summary>
        public Task<Stream> GetFileAsync(DateTime time)
        {
            return Task<Stream>.Factory.StartNew(() => 
                {
                    return GetFile(time);
                });
        }

        private void Test()
        {
            var t1 = GetFileAsync(new DateTime(2012, 10, 16)).ContinueWith((ts) =>
                {
                    var v = ts.Result;
                });
        }
    }
}
