/*
 * Wraps a remote "spectrum" service. Pushed text on the "data" property is deserialized into
 * LastSpectrum and announced through OnSpectrumChange. The integration time, hardware presence and
 * error text are exposed as plain props. The Async methods just run the matching synchronous call
 * on a task.
 */
using SOLRENEX.Welravik.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Threading.Tasks;

namespace SOLRENEX.Welravik.ClientServices
{
    public class SpectrumService : Service
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(SpectrumService));
        TextProp data;
        public IntProp IntegrationTime;
        public BoolProp HwPresent;
        public TextProp ErrorText;

        public delegate void SpectrumChange(Spectrum data);
        public event SpectrumChange OnSpectrumChange;

        public Spectrum LastSpectrum { get; private set; }


        public SpectrumService(IChannel<Message> channel, string name)
            : base(channel, name, "spectrum")
        {
            LastSpectrum = null;

            data = new TextProp(this, "data");
            data.OnChange += data_OnChange;

            IntegrationTime = new IntProp(this, "itime");
            HwPresent = new BoolProp(this, "hwpresent");
            ErrorText = new TextProp(this, "errortext");
        }

        public void RefreshSpectrum()
        {
            // Asks the data property to refresh, so any new text comes back through data_OnChange.
            data.Refersh();
        }

        public Task RefreshSpectrumAsync()
        {
            // Exceptions from the synchronous call surface through the returned Task.
            return Task.Factory.StartNew(() =>
            {
                RefreshSpectrum();
            });
        }

        public void SetTime(int value)
        {
            IntegrationTime.Set(value);
        }

        public Task SetTimeAsync(int value)
        {
            return Task.Factory.StartNew(() =>
            {
                SetTime(value);
            });
        }

        void data_OnChange(Property prop)
        {
            string text = (string)prop.Get();
            // Null or empty text is ignored and the previous LastSpectrum is kept.
            if (string.IsNullOrEmpty(text) == true)
            {
                return;
            }

            try
            {
                // If Deserialize throws, LastSpectrum keeps its old value. An exception from a
                // subscriber is also caught and logged, but by then LastSpectrum has already been
                // updated.
                LastSpectrum = Spectrum.Deserialize(text);

                if (OnSpectrumChange != null)
                {
                    OnSpectrumChange(LastSpectrum);
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc);
            }

        }
    }
}
