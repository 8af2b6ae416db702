/*
 * Wraps the FluorPen helpers as Command objects that a channel can run. Each Execute receives the
 * SerialIO, uses the inherited Timeout and stores its result in Answer, RawData or both. Ft and Qy
 * read the last address, start a built-in protocol with RP, wait, read the last address again and
 * fetch the bytes between the two addresses with MR, then decode a measurement from that block.
 * RPWithData follows the same sequence for any protocol and wait time but leaves decoding to the
 * caller.
 */
using System;
using System.Threading;
using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen.FluorPen
{    
    public class CommandDI : Command
    {
        public override void Execute(SerialIO io)
        {
            var res = Commands.DI(io, Timeout);
            Answer = new object[] { res };
        }

        public override string ToString()
        {
            return "DI";
        }
    }
    
    public class CommandMC : Command
    {
        public override void Execute(SerialIO io)
        {
            var res = Commands.MC(io, Timeout);
            Answer = new object[] { res };
        }

        public override string ToString()
        {
            return "MC";
        }
    }

    public class CommandGP : Command
    {
        public override void Execute(SerialIO io)
        {
            var protocols = Commands.GP(io, Timeout);
            Answer = new object[] { protocols };
        }

        public override string ToString()
        {
            return "GP";
        }
    }

    public class CommandRP : Command
    {
        /// <summary>
        /// Protected so that CommandRPWithData can send the same protocol it was built with.
        /// </summary>
        protected Protocol protocol;
        public CommandRP(Protocol protocol)
        {
            this.protocol = protocol;
        }
        public override void Execute(SerialIO io)
        {
            Commands.RP(io, protocol, Timeout);
        }

        public override string ToString()
        {
            return "RP";
        }
    }

    public class CommandFt : Command
    {
        public override void Execute(SerialIO io)
        {
            // The lock holds the port for the whole sequence, so no other command on this SerialIO
            // runs between the first address read and the memory read.
            lock (io)
            {
                var begin = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес до измерении

                Commands.RP(io, new Protocol("Ft", 'F'), Timeout);
                Thread.Sleep(1000); //ждем ответа
                var end = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес после измерения

                var responce = SOLRENEX.Hardware.Pen.Commands.MR(io, Timeout, begin, end);

                // The timestamp comes from the PC clock after the block is read, not from the pen.
                var time = new FluorPenTime(DateTime.Now); 
                int tmpF, tmp1F;
                // Byte 5 of the block selects the width. 0x04 means two 16-bit values at offsets 6
                // and 8, and 0x0B means two 32-bit values at offsets 6 and 10. Any other byte
                // throws.
                switch (responce[5]) 
                {
                    case 0x04:                        
                        tmpF = DataConvert.ToInt16(responce, 6);
                        tmp1F = DataConvert.ToInt16(responce, 8);
                        break;
                        
                    case 0x0B:
                        tmpF = DataConvert.ToInt32(responce, 6);
                        tmp1F = DataConvert.ToInt32(responce, 10);
                        break;
                    default:
                        throw new Exception("Wrong answer flag, not 32 or 16 bit response");
                }

                // Answer holds the time and then the two values in block order. RawData keeps the
                // whole block for callers that decode more.
                Answer = new object[] { time, tmpF, tmp1F };
                RawData = responce;
            }
        }
        public override string ToString()
        {
            return "Ft";
        }
        
    }
    
    public class CommandQy : Command
    {
        public override void Execute(SerialIO io)
        {
            lock (io)
            {
                var begin = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес до измерении

                Commands.RP(io, new Protocol("Qy", 'Q'), Timeout);
                // Same sequence as Ft, but with protocol 'Q' and a five-second pause.
                Thread.Sleep(5000); //ждем ответа
                var end = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес после измерения

                var responce = SOLRENEX.Hardware.Pen.Commands.MR(io, Timeout, begin, end);

                var time = new FluorPenTime(DateTime.Now);
                int tmpF, tmp1F, tmpFm, tmpWm;

                // 0x01 gives four 16-bit values at offsets 6, 8, 10 and 12. 0x0C gives four 32-bit
                // values at offsets 6, 10, 14 and 18.
                switch (responce[5])
                {
                    case 0x01:
                        {
                            tmpF = DataConvert.ToInt16(responce, 6);
                            tmp1F = DataConvert.ToInt16(responce, 8);
                            tmpFm = DataConvert.ToInt16(responce, 10);
                            tmpWm = DataConvert.ToInt16(responce, 12);
                        }
                        break;
                    case 0x0C:
                        {
                            tmpF = DataConvert.ToInt32(responce, 6);
                            tmp1F = DataConvert.ToInt32(responce, 10);
                            tmpFm = DataConvert.ToInt32(responce, 14);
                            tmpWm = DataConvert.ToInt32(responce, 18);
                        }
                        break;
                    default:
                        throw new Exception("Wrong answer flag, not 32 or 16 bit response");
                }                

                Answer = new object[] { time, tmpF, tmp1F, tmpFm, tmpWm };
                RawData = responce;
            }
        }
        public override string ToString()
        {
            return "Qy";
        }
        
    }

    public class CommandDS : Command
    {
        string text;
        public CommandDS(string cmd, int value)
        {
            // The value is appended as decimal text, so cmd "A" and 12 give "A12". That string is
            // passed to DS unchanged.
            this.text = cmd + value;
        }
        public override void Execute(SerialIO io)
        {
            SOLRENEX.Hardware.Pen.Commands.DS(io, Timeout, text);
        }
    }
    

    public class CommandRPWithData : CommandRP
    {
        /// <summary>
        /// Используются для протоколов ft или qy. В персональном протоколе необходимо указать количество точек записи, в которые сохранять данные
        /// Для ft, qy отправляется команда RP, команда ожидания 1000мс, команда MR с последнего адреса памяти до последнего, ответ возвращается в качестве RowData в данной команде
        /// </summary>
        TimeSpan waitTime;     
        /// <summary>
        /// waitTime replaces the fixed one- and five-second pauses that Ft and Qy use.
        /// </summary>
        public CommandRPWithData(Protocol protocol, TimeSpan waitTime):base(protocol)
        {
            this.waitTime = waitTime;
        }
        public override void Execute(SerialIO io)
        {
            var begin = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес до измерении

            Commands.RP(io, protocol, Timeout);
            Thread.Sleep(waitTime);
            var end = SOLRENEX.Hardware.Pen.Commands.ML(io, Timeout); //адрес после измерения

            byte[] responce = SOLRENEX.Hardware.Pen.Commands.MR(io, Timeout, begin, end);

            // Only RawData is set. Answer stays as the base class leaves it, so callers take the
            // block from RawData.
            RawData = responce;
        }
        public override string ToString()
        {
            return string.Format("RP {0}", protocol.Name);
        }
    }
}
