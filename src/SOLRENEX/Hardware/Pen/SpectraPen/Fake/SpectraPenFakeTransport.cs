/*
 * Simulates a SpectraPen. Bytes passed to Send accumulate in an input buffer, the first two
 * characters of a new request select a SimCommand, and that command consumes further input and
 * writes its reply to an output buffer, which is then handed to OnReceive subscribers. One command
 * is active at a time. Commands that need several exchanges, such as MR and the PAR wait, stay in
 * cmd and run again on each later Send until they report done. The memory commands share one
 * PenMemory, the time commands share one SpectraPenTime, and DI and OC replay files from the fake
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.Hardware.Pen.SpectraPen.Fake
{
    public class SpectraPenFakeTransport : Module, ITransport
    {
        /// <summary>
        /// Root folder for the files that DI replays (file "DI") and that OC replays (file "OC").
        /// </summary>
        readonly string fakeDirectory;
        public SpectraPenFakeTransport(string FakeDirectory)
        {
            fakeDirectory = FakeDirectory;
        }   

        /* *******************                 *******************

                [Fields and Properties]
        
         * ******************                  ******************/

        private const int MEMORY_RANGE = 65536;
        private const int INPUT_BUFFER_SIZE = 8192;
    	private const int OUTPUT_BUFFER_SIZE = 16384;
     
        /// <summary>
        /// Replies are written here and handed to OnReceive after a flip. The input buffer keeps
        /// unread bytes between Send calls because it is compacted at the end of each pass.
        /// </summary>
        private ByteBuffer outputBuffer = new ByteBuffer(OUTPUT_BUFFER_SIZE);
        private ByteBuffer inputBuffer = new ByteBuffer(INPUT_BUFFER_SIZE);
        /// <summary>
        /// Non-null while a command is in progress. Send then routes all further input to it
        /// instead of parsing a new code.
        /// </summary>
        private SimCommand cmd; //current command
        
        /// <summary>
        /// Shared by MR, ML, MS and ME, so an erase is visible to later reads.
        /// </summary>
        private PenMemory memory = new PenMemory(MEMORY_RANGE);
        /// <summary>
        /// Shared by the get-time and set-time commands and started from the PC clock at
        /// construction, so a set time is what a later get returns.
        /// </summary>
        private SpectraPenTime time = new SpectraPenTime(DateTime.Now);

        /// <summary>
        /// Send holds this lock for its whole run, so concurrent calls are processed one at a time.
        /// </summary>
        private object locker = new object();

        /* *******************                 *******************

                [ITransport members]
        
         * ******************                  ******************/

        public event TransportReceiveHandler OnReceive;

        public void Send(byte[] data) 
        {
        	lock(locker) 
        	{
        		// Put appends the new bytes. Flip switches the buffer to reading, so leftover
        		// unread bytes and the new ones are parsed together.
        		inputBuffer.Put(data);
        		inputBuffer.Flip();
        		
        		//if new command waiting... 
        		if(cmd == null && inputBuffer.Remaining >= 2) 
        		{
        			// ReadCommand takes the two-letter code, such as "WH". An unknown code throws
        			// SimException out of Send.
        			string read = SimCommand.ReadCommand(inputBuffer);
        			switch(read) 
        			{
        				case "WH": cmd = new SimWH(SpectraPenConst.NAME); break;
        				case "VE": cmd = new SimVE(SpectraPenConst.VERSION); break;
        				case "MR": cmd = new SimMR(memory); break;
        				case "ML": cmd = new SimML(memory); break;
        				case "MS": cmd = new SimMS(memory); break;
        				case "ME": cmd = new SimME(memory); break;
        				case "DI": cmd = new SimDI(Path.Combine(fakeDirectory, "DI")); break;
                        case "OC": cmd = new SimOC(Path.Combine(fakeDirectory, "OC")); break;
        				// RC carries one more character. "1" to "5" pick a sub-command. "6" is
        				// accepted but leaves cmd null, so nothing is replied. Anything else
        				// throws.
        				case "RC":
        					string readChar = string.Empty;
        					readChar += ((char)(inputBuffer.ReadByte())).ToString();
        					switch(readChar) 
        					{
        						case "6": break;
        						case "1": cmd = new SimWaitPAR(); break;
        						case "2": cmd = new SimSCOPE(); break;
        						case "3": cmd = new SimGetTime(time); break;
        						case "4": cmd = new SimSetTime(time); break;
        						case "5": cmd = new SimGetConstants(); break;
        						default:
        							throw new SimException("Unknown command");
        					}
        					break;
        				//не вдалося розібрати команду
        				default:
        					throw new SimException("Unknown command");
        			}
        		}	

        		
        		// With no active command, the unread input is kept for the next Send.
        		if(cmd == null) { inputBuffer.Compact(); return; }
        		// Execute may read more input and write reply bytes. A command that is not done
        		// stays in cmd for the next Send.
        		cmd.Execute(inputBuffer, outputBuffer); //запуск симулятора команди команди
        		//виконання команди завершено
        		if(cmd.IsDone())
        			cmd = null;

                inputBuffer.Compact();
        		// Only a pass that left bytes in the output buffer raises OnReceive. A command
        		// that writes nothing, such as ME, produces no event.
        		if(outputBuffer.Pos != 0) 
        		{
        			Invoke();
        		}
        	}
        }
        public void SetErrorState()
        {
            // The state change runs on a thread-pool task, so the call returns before the state
            // becomes FAIL. ResetState does the same for READY.
            Task.Factory.StartNew(()=> { SetState(ModuleState.FAIL); });
        }
        public void ResetState()
        {
            Task.Factory.StartNew(() => { SetState(ModuleState.READY); });
        }
        /// <summary>
        /// <para>Вызов события OnReceive.</para>
        /// <para>Дополнительно делается flip(переход из записи в чтение) и compact(отбрасывание прочитанных данных) выходного буфера.</para>
        /// </summary>
        protected void Invoke() 
        {
        	outputBuffer.Flip();
        	
        	if(OnReceive != null)
        		OnReceive(this, outputBuffer);
            
        	outputBuffer.Compact();        
        }

        /* *******************                 *******************

                      [SimCommands]
        
         * ******************                  ******************/

        private class SimWH : SimCommand 
        {
            /// <summary>
            /// Replies in one step with the name as text followed by a zero terminator. SimVE does
            /// the same with the version.
            /// </summary>
            protected string deviceName;
            public SimWH(string deviceName) 
            {
                this.deviceName = deviceName;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                outputBuffer.PutText(deviceName);
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
        private class SimSCOPE : SimCommand
        {
            Random rand = new Random();
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                // Reply layout: SCOPE flag, two 4-byte ints (1 and 100), SINGLE_ARRAY flag, a
                // 4-byte count of 256, then 256 floats as 1024 raw bytes and a zero terminator.
                outputBuffer.Put((byte)Commands.DataFlags.SCOPE);
                byte[] tempArray = BitConverter.GetBytes(1);
                outputBuffer.Put(tempArray);
                outputBuffer.Put(BitConverter.GetBytes(100));
                outputBuffer.Put((byte)Commands.DataFlags.SINGLE_ARRAY);
                float[] array = new float[256];
                for (int i = 0; i < array.Length; i++)
                {
                    // Next returns 5000–9999, so each value lies between about 5050.5 and 10100.
                    array[i] = (float)(rand.Next(5000, 10000)/0.99);
                }
                tempArray = BitConverter.GetBytes(array.Length);
                outputBuffer.Put(tempArray);
                byte[] data = new byte[array.Length * 4];
                Buffer.BlockCopy(array, 0, data, 0, data.Length);
                outputBuffer.Put(data);
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
        private class SimWaitPAR : SimCommand
        {
            Random rand = new Random();
            /// <summary>
            /// res collects the final reply. taskRun stops a second call from starting another
            /// wait.
            /// </summary>
            List<byte> res = new List<byte>();
            bool taskRun;
            /// <summary>
            /// The first call writes a WAIT_PAR packet, starts the one-second wait and returns to
            /// Send at the await with done still false. Each later call before the result arrives
            /// repeats the WAIT_PAR packet. Once res is filled, the next call sends it and
            /// finishes.
            /// </summary>
            public override async void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (res.Count != 0)
                {
                    inputBuffer.Flip();
                    outputBuffer.Put(res.ToArray());
                    done = true;
                    return;
                }
                outputBuffer.Put((byte)Commands.DataFlags.WAIT_PAR);
                outputBuffer.Put(1000);
                outputBuffer.Put((byte)0);
                if (taskRun)
                {
                    return;
                }
                taskRun = true;
                var array = await WaitingAsync();
                // Runs after the wait. The SCOPE header that the task already put into res is
                // followed by the returned SINGLE_VALUE bytes and a zero terminator.
                res.AddRange(array);
                res.Add(0);            
            }

            private Task<byte[]> WaitingAsync()
            {                
                return Task<byte[]>.Factory.StartNew(()=> 
                {
                    List<byte> arrayList = new List<byte>();
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    byte[] tempArray = BitConverter.GetBytes(1);
                    byte[] tempArray2 = BitConverter.GetBytes(100u);

                    // The task writes the header straight into res, before the returned value
                    // bytes are appended. The reply order is therefore SCOPE header, value, then
                    // 0.
                    res.Add((byte)Commands.DataFlags.SCOPE);
                    res.AddRange(tempArray);
                    res.AddRange(tempArray2);

                    arrayList.Add((byte)Commands.DataFlags.SINGLE_VALUE);
                    arrayList.AddRange(tempArray);
                    // Next returns 10000–49999, so the value ranges from 9500 to about 47499.05.
                    var par = (float)(rand.Next(10000, 50000) * 0.95);
                    arrayList.AddRange(BitConverter.GetBytes(par));
                    return arrayList.ToArray();
                });
            }
        }
        private class SimVE : SimCommand 
        {
            protected string version;
            public SimVE(string version) 
            {
                this.version = version;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                outputBuffer.PutText(version);
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
        private class SimDI : SimCommand 
        {
            protected readonly string filePath;
            public SimDI(string path) 
            {
                this.filePath = path;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                // Sends the whole file followed by a zero. A missing file throws SimException out
                // of Send.
                outputBuffer.Put(readFromFile());
                outputBuffer.Put((byte)0);
                done = true;
            }

            protected byte[] readFromFile() 
            {
                if (!File.Exists(filePath))
                    throw new SimException("File with data does not exist in current location");
                else
                {
                    return File.ReadAllBytes(filePath);
                }
            }
        }
        private class SimME : SimCommand 
        {
            public SimME(PenMemory memory) 
            {
                // Erase runs when the ME code is parsed. Execute only finishes and writes no reply
                // bytes.
                memory.Erase();
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                done = true;
            }
        }
        private class SimMR : SimCommand 
        {
            private enum State { PARAM, DATA}
            /// <summary>
            /// PARAM reads the address range and sends the first block. DATA handles each later
            /// reply from the host.
            /// </summary>
            State state = State.PARAM;

            int from;
            int to;
            int length;

            PenMemory memory;
            public SimMR(PenMemory memory) 
            {
                this.memory = memory;                
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                switch (state) 
                {
                    case State.PARAM:
                        // The parameters are "from:to" in decimal followed by a zero byte.
                        // "0:600\0" gives from 0, to 600 and length 600.
                        from = ReadFrom(inputBuffer);
                        to = ReadTo(inputBuffer);
                        // An empty or reversed range, a negative start or an end past the memory
                        // size throws.
                        if((length = to - from) <= 0)
                            throw new SimException(string.Format("Wrong MR interval (<{0};{1}>)", from, to));
                        if (from < 0 || to > memory.MemorySize)
                            throw new SimException("Wrong MR interval (Out of range)");
                        state = State.DATA;
                        break;
                    case State.DATA:
                        string readCommand = SimCommand.ReadCommand(inputBuffer);
                        // "ER" ends the transfer with no more data. "OK" asks for the next block.
                        // Anything else throws.
                        if (readCommand == "ER")
                        {
                            done = true;
                            return;
                        }
                        else if (readCommand != "OK") throw new SimException("Awaiting value is OK");
                        break;
                }

                // done becomes true only on an exchange that starts with nothing left to send, so
                // the host's OK after the last block ends the command with no output. For length
                // 600 the blocks are 256, 256 and 88 bytes, and the fourth exchange finishes.
                done = length == 0;
                if (!done) 
                {
                    // Each block is up to 256 bytes of memory plus one check byte.
                    int toCopy = Math.Min(256, length);
                    byte[] dataSend = new byte[toCopy + 1];
                    Array.Copy(memory.Memory, from, dataSend, 0, toCopy);
                    byte crc = ComputeCRC(dataSend);
                    dataSend[toCopy] = crc;
                    outputBuffer.Put(dataSend);
                    length -= toCopy;
                    from += toCopy;
                }                
            }

            /// <summary>
            /// Sums every byte except the last, wrapping at 256, and returns 256 minus the sum, so
            /// the data plus the check byte sum to 0 mod 256. For example, 0x10 and 0x20 sum to 48,
            /// which gives 208.
            /// </summary>
            private byte ComputeCRC(byte[] data) 
            {
                var size = data.Length - 1;
                byte crc = 0;
                for (int i = 0; i < size; i++)
                {
                    crc += data[i];
                }
                return (byte)(256 - crc);
            }

            private int ReadTo(ByteBuffer inputBuffer)
            {
                string res = string.Empty;

                byte next;
                // Reads up to the zero terminator. int.Parse throws on empty or non-numeric text.
                while ((next = inputBuffer.ReadByte()) != 0)
                    res += ((char)next).ToString(); 

                return int.Parse(res);
            }

            private int ReadFrom(ByteBuffer inputBuffer)
            {
                string res = string.Empty;

                byte next;
                // Stops at ':' or at a zero byte, leaving the rest of the request for ReadTo.
                while ((next = inputBuffer.ReadByte()) != 0)
                {
                    if (next == ':')
                        break;                    
                    res += ((char)next).ToString();                    
                }

                return int.Parse(res);
            }
        }
        private class SimML: SimCommand
        {
            private readonly int lastAddress;
            public SimML(PenMemory memory)
            {
                // The value is captured when the code is parsed and sent as decimal text with a
                // zero terminator. SimMS does the same with the memory size.
                lastAddress = memory.LastAddress;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                outputBuffer.PutText(lastAddress.ToString());
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
        private class SimMS: SimCommand
        {
            private readonly int memorySize;
            public SimMS(PenMemory memory)
            {
                memorySize = memory.MemorySize;
            }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                outputBuffer.PutText(memorySize.ToString());
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
        private class SimOC : SimCommand
        {
            private readonly string filePath;
            public SimOC(string path)
            {
                this.filePath = path;
            }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                // Reply layout: PROTOCOL flag, a 4-byte text length, the text encoded as ASCII,
                // and a zero terminator.
                outputBuffer.Put((byte)Commands.DataFlags.PROTOCOL);
                var text = readFromFile();
                outputBuffer.Put(BitConverter.GetBytes(text.Length));
                outputBuffer.Put(Encoding.ASCII.GetBytes(text));

                outputBuffer.Put((byte)0);
                done = true;
            }

            protected string readFromFile()
            {
                if (!File.Exists(filePath))
                    throw new SimException("File with data does not exist in current location");
                else
                {
                    return File.ReadAllText(filePath);
                }
            }
        }
        private class SimGetConstants : SimCommand
        {
            /// <summary>
            /// Sent as the CONST_TABLE flag, a count of 6, 48 raw bytes of doubles and a zero
            /// terminator.
            /// </summary>
            double[] sconst = { 0, 1, 0, 0, 0, 0 };
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                byte[] data = sconst
                    .SelectMany(value => BitConverter.GetBytes(value))
                    .ToArray();

                outputBuffer.Put((byte)Commands.DataFlags.CONST_TABLE);
                outputBuffer.Put(sconst.Length);
                outputBuffer.Put(data);
                outputBuffer.Put((byte)0);
                done = true;
            }
        }

        private class SimGetTime : SimCommand
        {
            SpectraPenTime spectraTime;
            public SimGetTime(SpectraPenTime spectraTime) 
            {
                this.spectraTime = spectraTime;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
               
                // Six ushorts, year through second, go out as 12 raw bytes after the ASCIIZ flag
                // and a count of 6, then a zero terminator.
                var timeData = timeToUshort();
                var sendData = new byte[timeData.Length * 2];
                Buffer.BlockCopy(timeData, 0, sendData, 0, sendData.Length);

                outputBuffer.Put((byte)Commands.DataFlags.ASCIIZ);
                outputBuffer.Put(timeData.Length);
                outputBuffer.Put(sendData);
                outputBuffer.Put((byte)0);
                done = true;
            }

            private ushort[] timeToUshort() 
            {
                return new ushort[6]
                {
                    Convert.ToUInt16(spectraTime.DateTime.Year),
                    Convert.ToUInt16(spectraTime.DateTime.Month),
                    Convert.ToUInt16(spectraTime.DateTime.Day),
                    Convert.ToUInt16(spectraTime.DateTime.Hour),
                    Convert.ToUInt16(spectraTime.DateTime.Minute),
                    Convert.ToUInt16(spectraTime.DateTime.Second),
                };
            }
        }
        private class SimSetTime : SimCommand
        {
            SpectraPenTime spectraTime;

            public SimSetTime(SpectraPenTime spectraTime)
            {
                this.spectraTime = spectraTime;
            }
            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                // Expects the layout that SimGetTime sends: a flag byte, a 4-byte count that must
                // be 6, twelve bytes of year through second, and a trailing byte. It then replies
                // with a single zero.
                byte[] temp = new byte[6*2];
                ushort[] timeData = new ushort[6];

                inputBuffer.ReadByte(); //спецификатор ASCIIZ
                int count = BitConverter.ToInt32(inputBuffer.ReadArray(4), 0);
                if (count != 6) throw new Exception(String.Format("Wrong count of parameters <Await: 6, Actual: {0}", count));

                inputBuffer.ReadArray(temp, 0, count*2);
                Buffer.BlockCopy(temp, 0, timeData, 0, temp.Length);

                inputBuffer.ReadByte();
                // The six values are passed in year-to-second order.
                spectraTime.SetTime(timeData);
                outputBuffer.Put((byte)0);
                done = true;
            }
        }
    }
}
