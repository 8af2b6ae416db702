/*
 * Turns a byte stream into commands one packet at a time. A header scan finds the FMTP marker and
 * reads the sequence ID and length. Once the whole payload is buffered, the CRC is checked and the
 * command ID and parameters are read as the definition set types them. Header and payload state
 * survive between calls, so later calls complete a packet split across several receives. Each
 * instance serves one stream and one definition set, and FmtpProcessor replaces it when the set
 * changes.
 */
using System;
using SOLRENEX.ServiceModel.IO;
using System.Text;
using SOLRENEX.Utils.Loggers;
using System.Collections.Generic;

namespace SOLRENEX.Hardware.Fmtp {

	public class FmtpDeserializer {

		static ILogger logger = Logger.GetLogger(typeof(FmtpDeserializer));

		enum State {
			Header,
			Data,
		}

		CommandDefSet cmdDefSet;
		State state;
		/// <summary>
		/// The length field plus one, so it also covers the trailing CRC byte.
		/// </summary>
		ushort payloadLen;
		ushort seqID;

		public FmtpDeserializer(CommandDefSet cmdDefSet) {
			this.cmdDefSet = cmdDefSet;
		}


		// res - null if message is incomplete
		public Command Process(ByteBuffer buffer) {
			while (state == State.Header) {
				// Eight bytes: four marker bytes, then the sequence ID and the length at two bytes
				// each.
				if (buffer.Remaining < 8) {
					return null;
				}
				int pos = buffer.Pos;
				byte p0 = buffer.Data[pos];
				byte p1 = buffer.Data[pos + 1];
				byte p2 = buffer.Data[pos + 2];
				byte p3 = buffer.Data[pos + 3];
				if (p0 == 'F' && p1 == 'M' && p2 == 'T' && p3 == 'P') {
					buffer.ReadInt();
					seqID = (ushort)buffer.ReadShort();
					payloadLen = (ushort)(buffer.ReadShort() + 1);
					state = State.Data;
				} else {
					// Drops one byte at a time until the marker lines up, resynchronising after
					// stray bytes.
					buffer.ReadByte();
				}
			}
			// In Data state the header is not read again, so this keeps returning null until the
			// rest of the payload arrives.
			if (buffer.Remaining < payloadLen) {
				return null;
			}
			// Reset before parsing, so after a CRC exception the next call still starts by
			// scanning for a header.
			state = State.Header;
			return ParseCommand(buffer, seqID, payloadLen);
		}

		// ----------------

		Command ParseCommand(ByteBuffer buffer, ushort seqID, ushort len) {
			// Runs before any read, so on a mismatch the payload bytes are still unread.
			CheckCRC(buffer, seqID, len);
			short cmdID = buffer.ReadShort();
			CommandDef def = cmdDefSet.GetDefinition(cmdID);
			object[] prms = ParseParams(buffer, def);
			return new Command(cmdID, seqID, prms);
		}

		object[] ParseParams(ByteBuffer buffer, CommandDef def) {
			List<object> list = new List<object>();
			// Parameters are read in definition order; a type not listed below reads no bytes.
			foreach (Param prm in def.Params) {
				Type type = prm.Type;
				if (type == typeof(bool)) {
					list.Add(buffer.ReadBool());
					continue;
				}
				if (type == typeof(sbyte)) {
					list.Add(buffer.ReadSByte());
					continue;
				}
				if (type == typeof(Int16)) {
					list.Add(buffer.ReadShort());
					continue;
				}
				if (type == typeof(Int32)) {
					list.Add(buffer.ReadInt());
					continue;
				}
				if (type == typeof(byte)) {
					list.Add(buffer.ReadByte());
					continue;
				}
				if (type == typeof(UInt16)) {
					list.Add(buffer.ReadUShort());
					continue;
				}
				if (type == typeof(UInt32)) {
					list.Add(buffer.ReadUint());
					continue;
				}
				if (type == typeof(float)) {
					list.Add(buffer.ReadFloat());
					continue;
				}
				if (type == typeof(byte[])) {
					list.Add(buffer.ReadArray(256));
					continue;
				}
				// Strings are ASCII read up to a 0x00 terminator, which is consumed but not kept.
				if (type == typeof(String)) {
					List<byte> arr = new List<byte>();
					while (true) {
						byte b = buffer.ReadByte();
						if (b == 0x00) {
							break;
						}
						arr.Add(b);
					}
					String str = Encoding.ASCII.GetString(arr.ToArray());
					list.Add(str);
					continue;
				}
			}
			buffer.ReadByte();	// 0x00
			return list.ToArray();
		}

		void CheckCRC(ByteBuffer buffer, ushort seqID, ushort len) {
			// collect data
			List<byte> list = new List<byte>();
			// The header is rebuilt from the decoded values with BitConverter, so its byte order
			// follows the machine's.
			list.AddRange(BitConverter.GetBytes(Const.PACKET_HDR));	// FMTP
			list.AddRange(BitConverter.GetBytes(seqID));
			list.AddRange(BitConverter.GetBytes((ushort)(len - 1)));	// len without crc byte
			int pos = buffer.Pos;
			// n indexes the CRC byte. For example, a length field of 5 gives payloadLen 6, five
			// payload bytes go into the check, and the CRC sits at pos + 5.
			int n = pos + len - 1;  // len without crc byte
			for (int i = pos; i < n; i++) {
				list.Add(buffer.Data[i]);
			}		
			// compute crc
			byte crc = ComputeCRC(list.ToArray());
			// parse crc from data and check
			byte expectedCRC = buffer.Data[n];
			if (crc != expectedCRC) {
				throw new Exception("Wrong CRC");
			}
		}

		byte ComputeCRC(byte[] data) {
			// XOR of every byte, so 0x01, 0x02 and 0x04 give 0x07; a packet's covered bytes XORed
			// with a matching CRC come to 0.
			byte crc = 0x00;
			for (int i = 0; i < data.Length; i++) {
				crc ^= data[i];
			}
			return crc;
		}






	}

}
