/*
 * Runs GSM commands one at a time against a SerialIO built on the processor's transport, and
 * checks phone numbers and PIN codes before they are used. The SerialIO subscribes to the
 * transport when it is built, so bytes are buffered from construction on. Query serialises command
 * execution under a private lock; Send is Query with the answer dropped. PhoneNumber and PinCode
 * are static helpers that throw a plain Exception on bad input.
 */
namespace SOLRENEX.Hardware.Gsm {
    using SOLRENEX.ServiceModel;
    using SOLRENEX.ServiceModel.IO;
    using SOLRENEX.ServiceModel.IO.Serial;
    using SOLRENEX.Utils.Loggers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public class GsmProcessor : Processor<Command>
    {
        private static ILogger logger = Logger.GetLogger(typeof(GsmProcessor));
        private SerialIO io;
        private object locker = new object();

        public GsmProcessor(ITransport transport)
            : base(transport)
        {
            // The SerialIO and this processor share one transport, and every exchange with it goes
            // through this io.
            io = new SerialIO(transport);
        }

        /// <summary>
        /// Goes through Query so that sending shares the lock and the error logging, and the
        /// returned command is discarded.
        /// </summary>
        public override void Send(Command message)
        {
            Query(message, TimeSpan.FromSeconds(1));
        }

        public override Command Query(Command message, TimeSpan timeout)
        {
            // The lock stops two callers' commands from interleaving their bytes on the shared io.
            lock (locker)
            {
                try
                {
                    // The command carries out its own exchange on the io, and any answer stays on
                    // the message object itself.
                    message.Execute(io);
                    InvokeMessage(message);
                }
                catch (Exception ex)
                {
                    // The failure is logged at debug level and rethrown unchanged, so the caller
                    // still sees the original exception.
                    logger.Debug(ex.Message);
                    throw;
                }
                // The result is the same object that was passed in, now carrying whatever Execute
                // stored on it.
                return message;
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Stop()
        {
            base.Stop();
        }

        public override bool IsAnswer(Command query, Command answer)
        {
            // Query returns the very object it was given, so the answer is compared with the query
            // by ==.
            return query == answer;
        }
    }

    public class PhoneNumber
    {

        /// <summary>
        /// The match is case-insensitive; a null phone makes Regex.Match throw before the format
        /// check.
        /// </summary>
        public static void Verify(string phone)
        {
            Regex regex = new Regex(GsmConst.PHONE_REGEX, RegexOptions.IgnoreCase);
            if (!regex.Match(phone).Success)
            {
                throw new Exception(string.Format("Wrong phone format: {0}", phone));
            }
        }

        private static void CheckAreNumbers(string phone)
        {
            int digit;
            // Each character is parsed on its own, so the first one that int.TryParse rejects (a
            // '+' or a space, for example) throws.
            foreach (char c in phone)
            {
                if (!(int.TryParse(c.ToString(), out digit)))
                {
                    throw new Exception("Phone number not numbers");
                }
            }
        }
    }

    public static class PinCode
    {

        /// <summary>
        /// For example, {1, 2, 3, 4} gives "1234".
        /// </summary>
        public static string ConvertToText(int[] pin)
        {
            CheckPin(pin);
            return string.Join(string.Empty, pin);
        }

        /// <summary>
        /// The string is validated and then converted a second time, so "1234" gives {1, 2, 3, 4}.
        /// </summary>
        public static int[] ConvertToInt(string pin)
        {
            CheckPin(pin);
            return Convert(pin);
        }

        public static void CheckPin(int[] pin)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 8)
            {
                throw new Exception("Wrong PIN code, await <4-8> numbers");
            }
        }

        public static void CheckPin(string pin)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 8)
            {
                throw new Exception("Wrong PIN code, await <4-8> numbers");
            }
            // The digits are converted only to reject bad characters, and the resulting array is
            // discarded.
            Convert(pin);
        }

        private static int[] Convert(string pin)
        {
            List<int> res = new List<int>();
            int digit;
            foreach (char c in pin)
            {
                // For example, "12a4" throws at 'a' and names that symbol in the message.
                if (!int.TryParse(c.ToString(), out digit))
                {
                    throw new Exception(string.Format("Wrong symbol in PIN ({0})", c.ToString()));
                }
                res.Add(digit);
            }

            return res.ToArray();
        }
    }
}
