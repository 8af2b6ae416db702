using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.ServiceModel.MsgBus;
using System.Xml.Serialization;
using System.Data.SqlServerCe;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using SOLRENEX.Utils;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Welravik.Protocol;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.Hardware.Gsm.Fake;
using System.IO;
using SOLRENEX.Welravik.ClientServices;

namespace SOLRENEX.Welravik.Server.Services.Gsm
{
    /// <summary>
    /// Databaze telefonnich cisel v XML souboru
    /// </summary>
    public class FileDbPhoneList : IPhoneList 
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(FileDbPhoneList));

        /// <summary>
        /// Seznam telefonnich cisel aa jejich popisu.
        /// Pouziva se pro serializaci do XML.
        /// </summary>
        List<Phone> phones = new List<Phone>();
        XmlSerializer serializer;
        string path;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="path">adresar pro soubor phone.xml</param>
        public FileDbPhoneList(string path)
        {
            // The serializer is built for List<Phone>, so the file holds the whole list, one
            // "item" element per number with "number" and "desc" attributes.
            this.serializer = new XmlSerializer(this.phones.GetType());  
            // path is a directory; the file inside it is always named phone.xml.
            this.path = Path.Combine(path, "phone.xml"); 
            // The file is read once, here; after that the in-memory list is the source and the
            // file only receives writes.
            this.LoadNumbers();
        }

        /// <summary>
        /// Prida telefonni cislo a jeho popis
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        /// <param name="description">Popis telefonniho cisla</param>
        public void AddPhone(string phone, string description)
        {
            try
            {
                PhoneNumber.Verify(phone);
                Phone x = new Phone(phone, description);
                // Numbers are unique by exact string match. The check runs before Add, so adding
                // the same number twice throws and the file is not rewritten.
                if (this.phones.Exists(m =>m.Number == phone)) throw new Exception("Number already exists");
                this.phones.Add(x);
                this.SubmitChanges();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                // The exception is rethrown after logging so the caller still sees the failure.
                throw;
            }
        }
        /// <summary>
        /// Vraci telefonni cisla 
        /// </summary>
        /// <returns>Pole telefonnich cisel jako textovych retezcu</returns>
        public string[] GetNumbers()
        {
            // ToArray returns a copy, so callers can iterate it while the list changes.
            return this.phones.Select(x => x.Number).ToArray();
        }
        /// <summary>
        /// Vymaze telefonni cislo ze seznamu
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        public void RemovePhone(string phone)
        {
            try
            {
                // Every entry with this number is removed. An unknown number removes nothing, but
                // the file is still rewritten.
                this.phones.RemoveAll(x => x.Number == phone);
                this.SubmitChanges();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Odeslani zmen do souboru
        /// </summary>
        void SubmitChanges()
        {
            // FileMode.Create truncates the file, so each save writes the complete current list.
            using (FileStream fs = new FileStream(this.path, FileMode.Create))
            {
                this.serializer.Serialize(fs, this.phones);
            }
        }
        /// <summary>
        /// Nacteni zmen ze souboru
        /// Pri prvnim spusteni je soubor prazdny
        /// </summary>
        void LoadNumbers()
        {
            // On first run there is no file and the list stays empty until the first add creates
            // it.
            if (File.Exists(this.path))
            {
                using (FileStream fs = new FileStream(this.path, FileMode.OpenOrCreate))
                {
                    // The loaded list replaces the empty one. It has the same type the serializer
                    // writes in SubmitChanges.
                    this.phones = (List<Phone>)this.serializer.Deserialize(fs);  
                }
            }
        }
    }
    /// <summary>
    /// Databaze postavena na SqlCe
    /// </summary>
    public class LocalDbPhoneList : DataContext, IPhoneList 
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(LocalDbPhoneList));

        Table<Phone> dbNumbers;
        /// <summary>
        /// This is a cache of numbers. GetNumbers reads only this cache, so it is reloaded after
        /// every successful submit.
        /// </summary>
        List<string> numbers=new List<string>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="conn"></param>
        public LocalDbPhoneList(System.Data.IDbConnection conn) : base(conn)
        {
            // On first use this creates the database and the "numbers" table from the Phone
            // mapping.
            if (!this.DatabaseExists()) this.CreateDatabase();
            this.dbNumbers = this.GetTable<Phone>();
            this.LoadNumbers();  
        }

        public static LocalDbPhoneList Create(string path)
        {
            // path is a directory, and the database file is config.sdf inside it.
            string connString = string.Format("Data Source={0}\\config.sdf" , path);
            SqlCeConnection cn = new SqlCeConnection(connString);
            return new LocalDbPhoneList(cn); 
        }
        /// <summary>
        /// Prida telefonni cislo a jeho popis
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        /// <param name="description">Popis telefonniho cisla</param>
        public void AddPhone(string phone, string description)
        {
            Phone m = null;
            try
            {
                PhoneNumber.Verify(phone);
                m = new Phone(phone, description);
                // The insert is only queued here. SubmitChanges writes it, and LoadNumbers then
                // refreshes the cache so GetNumbers sees the new number.
                this.dbNumbers.InsertOnSubmit(m);
                this.SubmitChanges();
                this.LoadNumbers();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                // This withdraws the queued insert, so a later SubmitChanges on this context does
                // not try to insert it again.
                if (m != null) this.dbNumbers.DeleteOnSubmit(m);
                throw;
            }
            
        }
        /// <summary>
        /// Vrati telefonni cislo
        /// </summary>
        /// <returns>Pole telefonnich cisel jako textovych retezcu</returns>
        public string[] GetNumbers()
        {
            return this.numbers.ToArray();
        }
        /// <summary>
        /// Vymaze telefonni cislo ze seznamu
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        public void RemovePhone(string phone)
        {
            try
            {
                // The query is deferred and runs when the delete is queued. Number is the primary
                // key, so at most one row matches.
                var x = from m in this.dbNumbers where m.Number == phone select m;
                this.dbNumbers.DeleteAllOnSubmit(x);
                this.SubmitChanges();
                this.LoadNumbers();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Nacte telefonni cisla z databaze do paměti
        /// </summary>
        private void LoadNumbers()
        {
            // A new list is built on each reload. If reading fails, the list is left empty or
            // partial and the error is only logged.
            this.numbers = new List<string>();
            try
            {
                // Enumerating the table queries the database on every reload.
                foreach (var m in this.dbNumbers)
                {
                    this.numbers.Add(m.Number);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }
    }
    /// <summary>
    /// Reprezentuje OR mapovani
    /// Je pouzito jak pro SqlCe tak pro serializaci do XML
    /// </summary>
    [XmlType(TypeName = "item")]
    [Table(Name = "numbers")]
    public class Phone
    {
        /// <summary>
        /// Telefonni cislo jako text
        /// </summary>
        [XmlAttribute("number"), Column(IsPrimaryKey = true)]
        public string Number;
        /// <summary>
        /// Popis telefonniho cisla
        /// </summary>
        [XmlAttribute("desc"), Column]
        public string Description;
        /// <summary>
        /// konstruktor nutny pro SQL a serializaci XML
        /// </summary>
        public Phone()
        {
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="number">Telefonni cislo</param>
        /// <param name="description">Popis</param>
        public Phone(string number, string description)
        {
            this.Number = number;
            this.Description = description;
        }
    }

    /// <summary>
    /// Konfigurace pouze GSM modemu
    /// Je analyzovana z XConfigu a pouzita v konstruktorech sluzeb
    /// </summary>
    public class GsmConfig : ServiceConfig
    {
        /// <summary>
        /// Rozsireni o atribut "port", tedy "COM1" etc.
        /// </summary>
        public string Port { get { return this.ReadAttribute<string>("port"); } }
        /// <summary>
        /// Atribut "fake": misto modemu na portu fake modem
        /// </summary>
        public string Fake { get { return this.ReadAttributeDef<string>("fake", string.Empty); } }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="root"></param>
        public GsmConfig(XElement root)
            : base(root)
        { 
        }

        /// <summary>
        /// Returns true only when Port has the form "host:port", for example "modem:5000" gives
        /// address "modem" and port 5000. A value without exactly one colon, such as "COM1",
        /// returns false with an empty address and port 0.
        /// </summary>
        public bool TryGet(out string address, out int port)
        {
            address = string.Empty;
            port = 0;

            string [] args = this.Port.Split(':');

            if(args.Length == 2)
            {
                try
	            {
		            address = args[0];
                    // A non-numeric port after the colon throws instead of returning false, so it
                    // never falls back to the serial port.
                    port = int.Parse(args[1]);
                    return true;
	            }
	            catch 
	            {
                    throw new Exception("Gsm port is not number");
	            }
            }
            return false;
        }

    }
    /// <summary>
    /// Reprezentuje GSM modem.
    /// </summary>
    [XConfig(typeof(GsmConfig))]
    public class GsmService : Service, Hardware.Gsm.IGsm, IPhoneList
    {
        public static readonly ILogger logger = Logger.GetLogger(typeof(GsmService));

        /// <summary>
        /// Reference na GSM modem.
        /// </summary>
        protected IGsm gsm;

        /// <summary>
        /// Diskova databaze telefonnich cisel na ktere se bude odesilat
        /// </summary>
        protected IPhoneList data;

        /// <summary>
        /// Udalost pouzita jako pomocny signal v metode RemovePhone()
        /// Poskytuje informaci do sluzby SMS
        /// </summary>
        public event EventHandler OnPhonesChange;

        /// <summary>
        /// Ryze jednoduche vzajmne vylouceni. Odeslani SMS a Test modemu
        /// se musi vzajemne vylucovat.
        /// </summary>
        object locker = new object();

        /// <summary>
        /// Vlastnost Ready je true pokud je modem pritomny a zaregistrovany v siti.
        /// </summary>
        public BoolProp Ready = new BoolProp("ready", false);

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="pool"></param>
        /// <param name="scfg"></param>
        public GsmService(PoolService pool, ServiceConfig scfg,string path)
            : base(pool, scfg.Name)
        {
            // The XConfig attribute on this class names GsmConfig. Any other config type fails
            // here with an InvalidCastException.
            GsmConfig cfg = (GsmConfig)scfg;
            // Phone numbers for this service are kept in phone.xml under path.
            this.data = new FileDbPhoneList(path);
            
            // Ready starts false and is registered before any modem is chosen.
            this.Insert(this.Ready, true);
  
            string address;
            int port;

            // The modem is chosen in this order: a network proxy when Port is "host:port", then
            // the fake modem when the fake attribute is non-empty, otherwise the serial port named
            // by Port at 115200 baud.
            if (cfg.TryGet(out address, out port))
            {
                GsmProxy proxy = new GsmProxy(address, port);
                // With a proxy, Ready follows the remote Ready property on every change, not only
                // at Start.
                proxy.Proxy.Ready.OnChange += ((p) => this.Ready.SetModel((bool)(p.Get())));
                this.gsm = proxy;    
            }
            else if (!string.IsNullOrEmpty(cfg.Fake))
            {
                this.gsm = new GsmChannel(new GsmFakeTransport());
            }
            else
            {
                this.gsm = new GsmChannel(new SerialTransport(cfg.Port, 115200));
            }
            
        }
        /// <summary>
        /// Odchytava prikazy GSM protokol a predava je do nadrazene Execute()
        /// </summary>
        /// <param name="pck"></param>
        public override void Execute(Message pck)
        {
            // Commands not handled here go to the base service.
            switch (pck.Command)
            {
                case GsmCommand.SendSMS:
                    CmdSendSMS(pck);
                    break;
                case GsmCommand.AddPhone:
                    CmdAddPhone(pck);
                    break;
                case GsmCommand.RemovePhone:
                    CmdRemovePhone(pck);
                    break;
                case GsmCommand.GetNumbers:
                    CmdGetNumbers(pck);
                    break;
                case GsmCommand.SendMultiSMS:
                    CmdSendMultiSMS(pck);
                    break;
                case GsmCommand.TestPresent:
                    CmdTestPresent(pck);
                    break;
                default:
                    base.Execute(pck);
                    break;
            }
            
        }
        /// <summary>
        /// Vrati pole telefonnich cisel z databaze
        /// </summary>
        /// <returns></returns>
        public string[] GetNumbers()
        {
            return this.data.GetNumbers();
        }
        /// <summary>
        /// Prida telefonni cislo do databaze
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        /// <param name="description">Popis telefonniho cisla</param>
        public void AddPhone(string phone, string description)
        {
            // This shares locker with SendSMS and TestPresent, so the list never changes while a
            // single SMS is being sent.
            lock (this.locker)
            {
                this.data.AddPhone(phone,description); 
                // The event is raised inside the lock and only after the store succeeded. A failed
                // add throws before this point and raises nothing.
                if (this.OnPhonesChange != null)
                {
                    // The event args are null, so handlers must not rely on them.
                    this.OnPhonesChange(this, null); 
                }
            }
        }
        /// <summary>
        /// Vymaze telefonni cislo z databaze
        /// </summary>
        /// <param name="phone">Telefonni cislo</param>
        public void RemovePhone(string phone)
        {
            lock (this.locker)
            {
                this.data.RemovePhone(phone); 
                if (this.OnPhonesChange != null)
                {
                    this.OnPhonesChange(this, null); 
                }
            }
        }
        /// <summary>
        /// Odesle SMS zprávu na zadane tel. cislo
        /// </summary>
        /// <param name="phone">Tel. cislo s mezinarodnim formatem</param>
        /// <param name="subject">Predmet zpravy</param>
        /// <param name="body">Telo zpravy</param>
        public void SendSMS(string phone, string subject, string body)
        {
            lock (this.locker)
            {
                try
                {
                    // Exceptions are logged and rethrown, and the lock is released on the way out.
                    this.gsm.SendSMS(phone, subject, body);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    throw;
                }
            }
        }
        /// <summary>
        /// Otestuje zda je modem pritomny a zaregistrovany a vrati jeho stav.
        /// </summary>
        /// <returns>True pokud je pritomny a zaregistrovany.</returns>
        public bool TestPresent()
        {
            lock (this.locker)
            {
                // This returns the cached Ready value and does not query the modem.
                return this.Ready.Value; 
            }
        }
        /// <summary>
        /// Start modemu
        /// </summary>
        public override void Start()
        {
            try
            {
                // Ready reflects a single test made at start. Any failure in Start or in the test
                // leaves Ready false.
                this.gsm.Start();
                this.Ready.SetModel(this.gsm.TestPresent());
            }
            catch (Exception ex)
            {
                logger.Warn(ex.Message); 
                this.Ready.SetModel(false);
            }

            // The base service is started even when the modem failed.
            base.Start(); 
        }
        /// <summary>
        /// Stop modemu
        /// </summary>
        public override void Stop()
        {
            try
            {
                this.gsm.Stop();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }

            // The base service is stopped even when stopping the modem threw.
            base.Stop();
        }
        /// <summary>
        /// Prijem paketu SendSMS
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdSendSMS(Message msg)
        {
            Message ack;
            string no = msg.GetArgument<string>(0);
            string subject = msg.GetArgument<string>(1);
            string body = msg.GetArgument<string>(2);

            try
            {
                this.SendSMS(no, subject, body);
                ack = msg.Create(ErrorCode.OK); 
            }
            catch (Exception ex)
            {
                // Any failure is reported as UNKNOWN with the exception text, so an ack is always
                // sent.
                ack = msg.Create(ErrorCode.UNKNOWN, ex.Message); 
            }
            this.Send(ack);
        }
        /// <summary>
        /// Prijem paketu AddPhone
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdAddPhone(Message msg)
        {
            // There is no catch here. A bad or duplicate number propagates out of Execute, and OK
            // is sent only after a successful add.
            this.AddPhone(msg.GetArgument<string>(0), msg.GetArgument<string>(1));
            this.Send(msg.Create(ErrorCode.OK));
        }
        /// <summary>
        /// Prijem paketu RemovePhone
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdRemovePhone(Message msg)
        {
            this.RemovePhone(msg.GetArgument<string>(0));
            this.Send(msg.Create(ErrorCode.OK));
        }
        /// <summary>
        /// Prijem paketu GetNumbers: cisla jsou parametry odpovedi
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdGetNumbers(Message msg)
        {
            // Each number becomes one reply argument. An empty list replies OK with no arguments.
            this.Send(msg.Create(ErrorCode.OK, this.GetNumbers().Cast<object>().ToArray()));
        }
        /// <summary>
        /// Prijem paketu SendMultiSMS: SMS na vsechna cisla ze seznamu
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdSendMultiSMS(Message msg)
        {
            Message ack;
            string subject = msg.GetArgument<string>(0);
            string body = msg.GetArgument<string>(1);

            try
            {
                // The list is copied once, before the loop, and the lock is taken per SMS. The
                // first failing send stops the loop, so earlier numbers have the message, later
                // ones do not, and the reply is UNKNOWN.
                foreach (string no in this.GetNumbers())
                {
                    this.SendSMS(no, subject, body);
                }
                ack = msg.Create(ErrorCode.OK); 
            }
            catch (Exception ex)
            {
                ack = msg.Create(ErrorCode.UNKNOWN, ex.Message); 
            }
            this.Send(ack);
        }
        /// <summary>
        /// Prijem paketu TestPresent
        /// </summary>
        /// <param name="msg">GSM protokol</param>
        void CmdTestPresent(Message msg)
        {
            Message ack;
            try
            {
                // An absent or unregistered modem is reported as HARDWARE_FAIL rather than
                // UNKNOWN.
                ack = msg.Create(this.TestPresent() ? ErrorCode.OK : ErrorCode.HARDWARE_FAIL); 
            }
            catch (Exception ex)
            {
                ack = msg.Create(ErrorCode.UNKNOWN, ex.Message); 
            }
            this.Send(ack);
        }
    }
}
