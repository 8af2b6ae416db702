/*
 * Turns each configured rule into a detector bound to a pool property, keeps the detectors in a
 * list it exposes for enumeration, and sends notifications when they signal. Each detector's email
 * and SMS flags come from a rule store in the service's data folder and are written back when a
 * detector raises OnChange. A signal in a non-ok state goes by SMS to every number of the gsm
 * service and by email through the mail service, as the detector's flags allow.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using SOLRENEX.Welravik.Server.Services.Smtp;
using SOLRENEX.Welravik.Server.Services.Gsm;
using System.Linq;
using System.Text;

using SOLRENEX.Welravik.Protocol;


namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    [SOLRENEX.Utils.XConfig(typeof(MonitorConfig))]
    public class MonitorService : Service, IDetectorList
    {
        public static readonly ILogger logger = Logger.GetLogger(typeof(MonitorService));

        private SmtpService mail;
        private GsmService gsm;

        private IRuleList data;

        public MonitorService(PoolService pool, ServiceConfig scfg, string path)
            : base(pool, scfg.Name)
        {
           
             // The rule store is opened first, so saved flags are loaded before detectors are
             // built.
             this.data = new FileDbRuleList(path);
            cfg = (MonitorConfig)scfg;
            // The sends below check both for null, so either service can be missing.
            mail = pool.TryGetService<SmtpService>("mail");
            gsm = pool.TryGetService<GsmService>("gsm");


            // cfg must be assigned before this call, since detector_OnSignal reads it once
            // detectors are subscribed.
            GenerateDetectors(pool, cfg);
            
        }

        public List<Detector> detectors = new List<Detector>();

        public IEnumerator<Detector> GetEnumerator()
        {
            return detectors.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void GenerateDetectors(PoolService pool, MonitorConfig cfg)
        {
            // Maps each kind that MonitorConfig.Rule.RuleType can return to its factory; all four
            // kinds are present.
            Dictionary<RuleType, Func<PoolService, MonitorConfig.Rule, Detector>> creators = new Dictionary<RuleType, Func<PoolService, MonitorConfig.Rule, Detector>>()
            {
                { RuleType.Bool, CreateBool},
               { RuleType.State, CreateState},
                { RuleType.BoolTime, CreateBoolTime},
                 { RuleType.Level, CreateLevel},
                
                
                
            };

            foreach (var item in cfg.Rules)
            {
                // Reading RuleType throws for a rule matching no kind, and that exception
                // propagates out of the constructor.
                Detector det = creators[item.RuleType](pool, item);

                // Settings are keyed by detector name; a name seen for the first time gets a
                // stored default with both flags off.
                var sett = data.GetSettings(det.Name);
                det.Assign(sett);
                det.OnSignal += new Detector.Signal(detector_OnSignal);
                det.OnChange += detector_OnChange;
                detectors.Add(det);
            }


        }

        

        Detector CreateBool(PoolService pool, MonitorConfig.Rule cfg)
        {
            string name = cfg.VarName;
            string typ = cfg.Type;
            string caption = cfg.Caption;
            string message = cfg.Message;
            string level = cfg.Level;

            // The property must be a BoolProp; another property type makes this cast throw
            // InvalidCastException.
            BoolProp prop = (BoolProp)pool.GetProperty(name);
            Detector det = new BoolDetector(name, prop, level, typ, caption, message);

            return det;
        }

        /// <summary>
        /// A state detector is named after its warning property, so its stored flags are keyed by
        /// wname.
        /// </summary>
        Detector CreateState(PoolService pool, MonitorConfig.Rule cfg)
        {
            string wname = cfg.WName;
            string ename = cfg.EName;
            string caption = cfg.Caption;
            BoolProp wprop = (BoolProp)pool.GetProperty(wname);
            string wmessage = cfg.WMessage;

            BoolProp eprop = (BoolProp)pool.GetProperty(ename);
            string emessage = cfg.EMessage;

             Detector det = new StateDetector(wname,caption ,wprop,wmessage, eprop,emessage);

            return det;

            
        }


        Detector CreateBoolTime(PoolService pool, MonitorConfig.Rule cfg)
        {
            string name = cfg.VarName;
            string typ = cfg.Type;
            string caption = cfg.Caption;
            string message = cfg.Message;
            string level = cfg.Level;
            // TimeSpan.Parse cannot fail here, since the BoolTime kind is chosen only when the
            // time attribute already parses.
            TimeSpan span = TimeSpan.Parse(cfg.Time);

            BoolProp prop = (BoolProp)pool.GetProperty(name);
            Detector det = new BoolTimeDetector(name, prop, level, typ, caption, message, span);

            return det;
        }

        Detector CreateLevel(PoolService pool,MonitorConfig.Rule cfg)
        {
           string name = cfg.VarName;
           string typ = cfg.Type;
           string caption = cfg.Caption;
           string message = cfg.Message;
           string min = cfg.Min;
           string max= cfg.Max;

            IntProp prop = (IntProp)pool.GetProperty(name);
            Detector det = new LevelDetector(name, prop, min,max, typ, caption, message);
             
            return det;
        }

     


        /// <summary>
        /// Re-fetches the stored entry by name, copies the detector's current flags into it and
        /// saves; SetSettings looks up the same entry again and writes these values.
        /// </summary>
        void detector_OnChange(Detector detector)
        {
           var sett = data.GetSettings(detector.Name);
            sett.Email = detector.Email;
            sett.Sms = detector.Sms;

            data.SetSettings(sett);
        }
        private MonitorConfig cfg;

        void detector_OnSignal(Detector detector)
        {

            try
            {
                // Recoveries are not announced: a detector reporting ok sends nothing. GetState is
                // used, so a StateDetector reports from its live properties.
                if (detector.GetState() == Detector.DetectorState.ok)
                    return; 

                logger.Info("Detector:{0} -> {1}", detector.Caption, detector.GetMessage());

                string subject = cfg.DeviceName + ":" + detector.StateToString();
                string messgae = detector.GetMessage();

                if (detector.Sms && gsm != null)
                {
                    var nums = gsm.GetNumbers();
                    foreach (var item in nums)
                    {
                        try
                        {
                            // A failing number is skipped silently so the remaining numbers still
                            // get the SMS.
                            gsm.SendSMS(item, subject, messgae);
                        }

                        catch { }

                    }
                }

                if (detector.Email && mail != null)
                {
                    // The email body is each device info line, then the detector message.
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in cfg.DeviceInfo)
                    {
                        sb.AppendLine(item);
                    }

                    sb.Append(messgae);
                    try
                    {
                        mail.SendEmail(subject, sb.ToString());
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Message);
                    }
                }



            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            
            }

           
        }

    }
}
