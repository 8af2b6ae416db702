/*
 * Keeps per-detector notification flags in a rule.xml file under the given folder, held in memory
 * as a list. The file is read once at construction, and each new or changed entry rewrites the
 * whole list to disk. A lookup by a name not yet stored creates and saves a default entry with
 * both flags off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Data.Linq.Mapping;
using SOLRENEX.Utils.Loggers;
using System.Xml.Serialization;
using System.IO;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class FileDbRuleList : IRuleList
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(FileDbRuleList));
        XmlSerializer serializer;
        string path;

        List<Rule> rules = new List<Rule>();

        public FileDbRuleList(string path)
        {
            serializer = new XmlSerializer(rules.GetType());
            this.path = Path.Combine(path, "rule.xml");
            LoadRules();
        }


        public Rule GetSettings(string name)
        {

           

            // Names are matched with ordinal string equality; if the file holds duplicates, the
            // first one wins.
            Rule rule =  rules.FirstOrDefault(x => x.Name == name);

            if (rule == null)
            {
                rule = new Rule() { Name = name, Email = false, Sms = false };
                rules.Add(rule);
                SubmitChanges();
            }
          

            return rule;
        }



        /// <summary>
        /// Copies the flags onto the entry found or created by GetSettings; any failure, including
        /// a write error, is only logged.
        /// </summary>
        public void SetSettings(Rule rule)
        {
            try
            {

                Rule res = GetSettings(rule.Name);
                res.Email = rule.Email;
                res.Sms = rule.Sms;
                SubmitChanges();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        private void SubmitChanges()
        {
            // FileMode.Create truncates an existing file, so it ends up holding exactly the
            // current list.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(fs, rules);
            }
        }

        private void LoadRules()
        {
            if (!File.Exists(path))
                return;
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate))
            {
                rules = (List<Rule>)serializer.Deserialize(fs);
               
            }
        }

    

    }


}
