/*
 * Keeps recipient addresses in memory and mirrors them to an XML file through XmlSerializer. The
 * constructor loads the file once, and each successful add or remove then rewrites the whole file
 * from the in-memory list.
 */
using System;
using System.Xml.Serialization;
using SOLRENEX.Utils.Loggers;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;

namespace SOLRENEX.Smtp
{
    public class FileDbEmailList : IEmailList
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(FileDbEmailList));

        /// <summary>
        /// Built for List&lt;Email&gt;, so the same instance both reads and writes the file.
        /// </summary>
        private XmlSerializer serializer;
        private List<Email> emails = new List<Email>();
        private string filename;

        public FileDbEmailList(string filename)
        {
            serializer = new XmlSerializer(emails.GetType());
            this.filename = filename;

            LoadEmails();
        }

        /// <summary>
        /// Rejects text that fails EmailAddress.Verify, and also exact, case-sensitive duplicates.
        /// The error is logged and rethrown so the caller can show it.
        /// </summary>
        public void AddEmail(string addr)
        {
            try
            {
                if (!EmailAddress.Verify(addr))
                {
                    throw new Exception("This is not valid email");
                }

                var email = new Email(addr);

                if (emails.Exists(x => x.Address == addr))
                {
                    throw new Exception("Email already exists");
                }

                emails.Add(email);

                SubmitChanges();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                throw;
            }
        }

        public string[] GetAddresses()
        {
            return emails.Select(x => x.Address).ToArray();
        }

        public void RemoveEmail(string addr)
        {
            try
            {
                // Removes every entry with exactly this text. An unknown address removes nothing
                // but still rewrites the file. Errors here are only logged.
                emails.RemoveAll(x => x.Address == addr);

                SubmitChanges();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }
        }

        private void SubmitChanges()
        {
            // FileMode.Create truncates an existing file, so after a successful write the file
            // holds exactly the current list.
            using (var fs = new FileStream(filename, FileMode.Create))
            {
                serializer.Serialize(fs, emails);
            }
        }

        private void LoadEmails()
        {
            // A missing file leaves the list empty, and the first add creates the file.
            if (!File.Exists(filename))
            {
                return ;
            }

            try
            {
                using (var fs = new FileStream(filename, FileMode.OpenOrCreate))
                {
                    emails = (List<Email>)serializer.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                // Deserialize failed before the assignment, so the list is still the empty initial
                // one and ends up holding just the support address. With filename null, each later
                // SubmitChanges throws from FileStream: AddEmail passes that on after the address
                // is already in memory, and RemoveEmail only logs it.
                logger.Error(e.Message);
                emails.Add(new Email(SmtpConst.SUPPORT_MAIL));
                filename = null; // a file that can't be read is not overwritten
            }
        }
    }
}
