using System;
using System.Collections.Generic;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// Byte7 boards in memory, answering the 7-byte packets the host sends.
    /// A light board (its address is given) holds per channel a value and a state: instr 0 and 2 set them,
    /// 1 and 3 are answered with them. Any other address is a sensor board: each opcode is a register
    /// holding a reading, answered to a query (AddressType.ONE) and written by a setter (AddressType.Plc).
    /// Packets to ALL/GROUP (speed settings) are taken without answer.
    /// </summary>
    public class Byte7FakeTransport : Module, ITransport
    {
        private const int LENGTH = 7;
        /// <summary>
        /// Opcode is the top 6 bits of byte 4, so 64 registers cover every opcode a packet can
        /// carry.
        /// </summary>
        private const int OPCODES = 64;

        private static Random rand = new Random();
        private HashSet<int> lights;
        private Dictionary<int, int[]> boards = new Dictionary<int, int[]>();
        private ByteBuffer inputBuffer = new ByteBuffer(4096);
        private ByteBuffer outputBuffer = new ByteBuffer(4096);

        public event TransportReceiveHandler OnReceive;

        public Byte7FakeTransport(params int[] lights)
        {
            this.lights = new HashSet<int>(lights);
        }

        public void Send(byte[] data)
        {
            lock (inputBuffer)
            {
                // Bytes may arrive split or joined, so only whole 7-byte packets are executed and
                // any partial tail waits for the next Send.
                inputBuffer.Put(data);
                inputBuffer.Flip();
                while (inputBuffer.Remaining >= LENGTH)
                    Execute(Packet.Parse(inputBuffer.ReadArray(LENGTH)));
                inputBuffer.Compact();
            }
        }

        private void Execute(Packet packet)
        {
            // ALL and GROUP packets get no answer and create no board.
            if (packet.Type != AddressType.ONE && packet.Type != AddressType.Plc)
                return;
            int[] registers = Board(packet.Address);
            int opcode = packet.Opcode;
            if (packet.Type == AddressType.Plc)
            {
                // A setter write is stored on any board, light or sensor, and is never answered.
                registers[opcode] = packet.Payload;
                return;
            }
            // Even instr on a light board is a set, stored in the odd register after it: channel 2
            // instr 0 is opcode 8 and lands in 9, which instr 1 (opcode 9) reads back.
            if (lights.Contains(packet.Address) && (opcode & 1) == 0)
            {
                registers[opcode | 1] = packet.Payload;
                return;
            }
            Answer(new Packet(AddressType.ONE, packet.Address, opcode, registers[opcode]));
        }

        private int[] Board(int address)
        {
            int[] registers;
            if (!boards.TryGetValue(address, out registers))
            {
                // Boards are created on first use; a light board starts at all zeros, a sensor
                // board at random readings 0..1023, which fit the 10-bit payload.
                registers = new int[OPCODES];
                if (!lights.Contains(address))
                {
                    for (int i = 0; i < OPCODES; i++)
                        registers[i] = rand.Next(1024);
                }
                boards[address] = registers;
            }
            return registers;
        }

        private void Answer(Packet packet)
        {
            // Answers are delivered synchronously through OnReceive inside Send; Compact keeps
            // whatever the handler did not read.
            outputBuffer.Put(packet.ToArray());
            outputBuffer.Flip();
            if (OnReceive != null)
                OnReceive(this, outputBuffer);
            outputBuffer.Compact();
        }
    }
}
