/*
 * Builds the wire form of a Message that MessageProcessor decodes. The five header ints are
 * written first, then each payload item as a ParamType tag byte followed by its value. GetBytes
 * puts the collected count in front as the packet's length prefix. CompatibleMode and
 * EnabledUnicode are static, so they apply to every serializer and every MessageProcessor in the
 * process.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
    using SOLRENEX.ServiceModel.Common;

    using System;
    using System.Globalization;

    public class MessageSerializer
    {
        /// <summary>
        /// When true, bools go out as INT32 1 or 0; the BoolProp Convert methods on both ends map a
        /// positive int back to true.
        /// </summary>
        public static bool CompatibleMode = false;

        // Unicode/ASCII -> EnabledUnicode(false) default
        public static bool EnabledUnicode = false;

        //-------------------------------------------
        //-------------------------------------------
        private Serializer sr = new Serializer();

        public void Append(int value)
        {
            sr.Put(value);
        }

        public void AppendParams(object[] values)
        {
            foreach (var value in values)
            {
                AppendParam(value);
            }
        }

        /// <summary>
        /// Types are tested in order and the first match writes its tag and value. Null and any
        /// type not listed write nothing, so the receiver gets fewer payload items than were sent.
        /// </summary>
        public void AppendParam(object value)
        {
            if (value is bool)
            {
                if (CompatibleMode)
                {
                    AppendParam((bool)value ? 1 : 0);
                    return;
                }
                sr.Put((byte)ParamType.BOOL);
                sr.Put((bool)value);
                return;
            }

            if (value is byte)
            {
                sr.Put((byte)ParamType.BYTE);
                sr.Put((byte)value);
                return;
            }

            if (value is short)
            {
                sr.Put((byte)ParamType.INT16);
                sr.Put((short)value);
                return;
            }

            if (value is int)
            {
                sr.Put((byte)ParamType.INT32);
                sr.Put((int)value);
                return;
            }

            if (value is long)
            {
                sr.Put((byte)ParamType.LONG);
                sr.Put((long)value);
                return;
            }

            if (value is float)
            {
                sr.Put((byte)ParamType.FLOAT);
                sr.Put((float)value);
                return;
            }

            if (value is double)
            {
                sr.Put((byte)ParamType.DOUBLE);
                sr.Put((double)value);
                return;
            }

            if (value is byte[])
            {
                sr.Put((byte)ParamType.BYTEARRAY);
                sr.Put((byte[])value);
                return;
            }

            if (value is string)
            {
                // The reader expects a 4-byte length after this tag, then bytes in the encoding
                // selected by the same EnabledUnicode flag.
                sr.Put((byte)ParamType.STRING);
                if (EnabledUnicode)
                    sr.PutLenWideStr((string)value);
                else
                    sr.PutLenAsciiStr((string)value);
                return;
            }

            if (value is DateTime)
            {
                // Sent as an invariant-culture string, so the receiver gets a STRING parameter,
                // not a DateTime.
                AppendParam(((DateTime)value).ToString(CultureInfo.InvariantCulture));
                return;
            }
        }

        public byte[] GetBytes()
        {
            var packet = new Serializer();

            // The count goes first so that MessageProcessor.ReadPacketLength reads it as the size
            // of the header plus the parameters.
            packet.Put(sr.Count);
            packet.AddRange(sr);

            return packet.ToArray();
        }

        //-------------------------------------------
        //-------------------------------------------
        public static byte[] Serialize(Message message)
        {
            var serializer = new MessageSerializer();

            // The order must match MessageProcessor.ReadHeader: sequence, service, channel,
            // command, error.
            serializer.Append(message.SeqID);
            serializer.Append(message.ServiceID);
            serializer.Append(message.ChannelID);
            serializer.Append(message.Command);
            serializer.Append(message.Error);

            // With a null payload, only the header is written.
            if (message.Payload != null)
                serializer.AppendParams(message.Payload);

            return serializer.GetBytes();
        }
    }
}
