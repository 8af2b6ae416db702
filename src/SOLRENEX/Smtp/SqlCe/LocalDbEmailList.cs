/*
 * Keeps recipient addresses in a SQL CE table through LINQ to SQL, creating the database on first
 * use. Reads are served from a cached list of strings, which is rebuilt from the table after every
 * successful add or remove.
 */
using System;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using SOLRENEX.Utils.Loggers;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Data.SqlServerCe;

namespace SOLRENEX.Smtp.SqlCe
{
    public class LocalDbEmailList : DataContext, IEmailList
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(LocalDbEmailList));

        private Table<Email> dbEmails;
        private List<string> emails = new List<string>();

        public LocalDbEmailList(IDbConnection conn) : base(conn)
        {
            if (!this.DatabaseExists())
            {
                this.CreateDatabase();
            }

            dbEmails = GetTable<Email>();
            LoadEmails();
        }

        /// <summary>
        /// Opens config.sdf inside the given folder; the constructor creates it if it does not
        /// exist.
        /// </summary>
        public static LocalDbEmailList Create(string path)
        {
            return new LocalDbEmailList(new SqlCeConnection("Data Source=" + System.IO.Path.Combine(path, "config.sdf")));
        }

        /// <summary>
        /// Address is the table's primary key, so a duplicate makes the insert fail and lands in
        /// the catch below, just as an invalid address does.
        /// </summary>
        public void AddEmail(string email)
        {
            try
            {
                if (!EmailAddress.Verify(email))
                {
                    throw new Exception("This is not valid email");
                }

                dbEmails.InsertOnSubmit(new Email(email));
                SubmitChanges();

                LoadEmails();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // Withdraws the pending insert so the failed row is not retried by the next
                // SubmitChanges, then rethrows for the caller.
                dbEmails.DeleteAllOnSubmit(GetChangeSet().Inserts.OfType<Email>());
                throw;
            }
        }

        public void RemoveEmail(string addr)
        {
            try
            {
                // Matching rows are deleted in one submit, and an unknown address deletes nothing.
                // On error the failure is only logged and the cache stays as it was.
                var list = dbEmails.Where(x => x.Address == addr);

                dbEmails.DeleteAllOnSubmit(list);

                SubmitChanges();
                LoadEmails();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
        }

        public string[] GetAddresses()
        {
            // Returns a new array built from the cache, without querying the database.
            return emails.ToArray();
        }

        private void LoadEmails()
        {
            emails = new List<string>();

            try
            {
                foreach (var x in dbEmails)
                {
                    emails.Add(x.Address);
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // If enumeration fails, the rows already read are kept and the support address is
                // added after them.
                emails.Add(SmtpConst.SUPPORT_MAIL);
            }
        }
    }
}
