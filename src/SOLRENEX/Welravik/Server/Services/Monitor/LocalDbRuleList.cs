/*
 * Stores per-detector notification flags in a SQL Server Compact database through LINQ to SQL,
 * creating the database on first use. A lookup by a new name inserts and submits a default entry
 * with both flags off; updates change the tracked entity and submit it.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Data.Linq.Mapping;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public static class TableExtension
    {
        /// <summary>
        /// Returns the first row matching the predicate, or null when none match, using a count
        /// query followed by a separate query for the first row.
        /// </summary>
        public static T FindFirst<T>(this Table<T> table, System.Linq.Expressions.Expression<Func<T, bool>> predicate)where T: class
        {
            var list =  table.Where(predicate);
            if (list.Count() == 0)
                return null;

            return list.First();
        }

    }
    public class LocalDbRuleList : DataContext,IRuleList
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(LocalDbRuleList));
        private Table<Rule> dbRules;

        public LocalDbRuleList(IDbConnection conn) : base(conn)
        {
            if (!DatabaseExists())
                CreateDatabase();
            dbRules = GetTable<Rule>();
        }


        public static LocalDbRuleList Create(string path)
        {
            // The database file is always named rule.sdf inside the given folder.
            string str = String.Format("Data Source={0}\\rule.sdf", path);
            SqlCeConnection conn = new SqlCeConnection(str);
            return new LocalDbRuleList(conn);
        }
       

        public Rule GetSettings(string name)
        {



            Rule rule = dbRules.FindFirst(x => x.Name == name);

        
                if (rule == null)
                {
                    rule = new Rule() { Name = name, Email = false, Sms = false };

                    dbRules.InsertOnSubmit(rule);
                    SubmitChanges();
                }
          

            return rule;
        }



        public void SetSettings(Rule rule)
        {
           try{

                  // The returned entity is tracked by this DataContext, so setting its fields and
                  // calling SubmitChanges writes the update; errors are only logged.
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


    
    


    }


}
