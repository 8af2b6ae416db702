/*
 * Fake peristaltic pump handler with a direction, an on/off state, a flow, minimum and maximum
 * flow values and a speed factor. Flow is normally Max times Speed and is recomputed when either
 * of them changes, though SET_FLOW can overwrite it directly. GET_ALL returns the whole state, and
 * unknown IDs return null.
 */
using SOLRENEX.Fmtp;
using SOLRENEX.Utils;
using System;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts
{
    /// <summary>
    /// Команды относящиеся к перистальтическим насосам
    /// </summary>
    class PeristalticPump : IFakePart
    {
        /// <summary>
        /// Direction starts at 0, the sbyte default, until SET_DIRECTION stores 1 or -1.
        /// </summary>
        public sbyte Direction { get; private set; }
        public bool State { get; private set; }
        public float Flow { get; private set; }
        public float Min { get; private set; }
        public float Max { get; private set; }
        public float Speed { get; private set; }
        public PeristalticPump()
        {
            State = false;
            Min = 1;
            Max = 10;
            Speed = 1;
            // The initial flow is 10 times 1, so 10.
            Flow = Max * Speed;
        }
        public Command Process(Command message)
        {

            switch (message.CommandID)
            {
                case (short)SOLRENEX.Fmtp.PPumpCommandSet.GET_ALL:
                    return new Command((short)PPumpCommandSet.REP_ALL, message.SeqID, Direction, State, Flow, Min, Max);
                case (short)SOLRENEX.Fmtp.PPumpCommandSet.SET_FLOW:
                    // A null data array, or a first item that is not a float, gets ERR_BAD_PARAM.
                    // A later change to speed or maximum recomputes Flow and replaces this value.
                    if (message.Data == null || message.Data[0].GetType() != typeof(float))
                    {
                        return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.ERR_BAD_PARAM, message.SeqID);
                    }
                    Flow = (float)message.Data[0];
                    return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.RET_OK, message.SeqID);

                // Speed must be a float from 0.1 to 1.0 inclusive. For example, 0.5 with Max 10
                // sets Flow to 5, while 1.5 is rejected with ERR_BAD_PARAM.
                case (short)SOLRENEX.Fmtp.PPumpCommandSet.SET_SPEED:
                    // Проверим Speed
                    if (message.Data == null || message.Data[0].GetType() != typeof(float) || (float)message.Data[0] < 0.1f || (float)message.Data[0] > 1.0f)
                    {
                        return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.ERR_BAD_PARAM, message.SeqID);
                    }
                    Speed = (float)message.Data[0];
                    Flow = Speed * Max;     // change FLOW
                    return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.RET_OK, message.SeqID);
                case (short)SOLRENEX.Fmtp.PPumpCommandSet.SET_MAXFLOW:
                    // With Speed 0.5, a new maximum of 20 gives a Flow of 10.
                    Max = (float)message.Data[0];
                    Flow = Max * Speed;     // change FLOW
                    return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.RET_OK, message.SeqID);

                case (short)SOLRENEX.Fmtp.PPumpCommandSet.SET_STATE:
                    State = (bool)message.Data[0];
                    return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.RET_OK, message.SeqID);

                case (short)SOLRENEX.Fmtp.PPumpCommandSet.SET_DIRECTION:
                    // Values other than 1 and -1 throw rather than produce an error reply.
                    var direction = (sbyte)message.Data[0];
                    if (direction != 1 && direction != -1)
                    {
                        throw new Exception("Wrong value, expect -1 (left) or 1 (right)");
                    }
                    Direction = direction;
                    return new Command((short)SOLRENEX.Fmtp.PPumpCommandSet.RET_OK, message.SeqID);
                default:
                    return null;
            }
        }

        public void LoadFrom(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }

        public void SaveTo(ValueConfig cfg)
        {
            throw new NotImplementedException();
        }
    }
}
