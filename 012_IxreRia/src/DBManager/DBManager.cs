/*
 * Keeps one open SQLite connection for the process behind a lazily created singleton and runs all
 * SQL through it. The constructor picks the database file, opens it, lets DBVersioning check and
 * update the schema, then compacts it; any failure is logged and rethrown. Every Execute method
 * builds its command through SetupCommand, which enlists it in the pending transaction, so
 * BeginTransaction must precede the statements and CommitTransaction or RollbackTransaction must
 * follow them.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Reflection;
using Utilities;

namespace IxreRia.DBManager
{
    public class DBManager
    {
        #region Singleton pattern implementation
        private static DBManager instance;
        #endregion

        private const string SQL_CONN_STRING = "Data Source = {0};";
        /// <summary>
        /// Schema version written by CheckAndUpdateDB during construction; -1 only before that
        /// call.
        /// </summary>
        public int DBVersion = -1;

        private readonly SQLiteConnection sqlConn = null;
        private DbTransaction sqlTran = null;

        protected DBManager()
        {
            bool debugMode = false;

            debugMode = false;

            // With a debugger attached, the bundled SS.db beside the executable is opened directly
            // instead of the per-user copy.
            if (Debugger.IsAttached)
            {
                debugMode = true;
            }
            
            try
            {
                String fn = debugMode ? getLocalDatabaseFile() : getDatabaseFile();
                String connString = String.Format(SQL_CONN_STRING, fn);
                sqlConn = new SQLiteConnection(connString);
                sqlConn.Open();
                // A false result aborts construction, so no instance exists whose schema was not
                // confirmed.
                if (!DBUtils.DBVersioning.CheckAndUpdateDB(sqlConn, out DBVersion))
                {
                    throw new ApplicationException("DB structure synchronization failed!");
                }

                //NOTE:Compact DB Occasionally
                ExecuteNonQuery("vacuum;");
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                // Rethrowing leaves the singleton field null, so the next Instance access retries
                // construction from scratch.
                throw;
            }
        }

        public static DBManager Instance
        {
            get 
            {
                // Created on first access without locking; later calls return the same object and
                // connection.
                if (instance == null)
                    instance = new DBManager(); 
                return instance;
            }
        }

        private static string getDatabaseFile()
        {
            // The same user file that BLManager.PrepareDatabaseForUser copies and brings up to date.
            FileInfo fi = new FileInfo(DBUtils.DBManager.getDatabaseFile());
            // On first run the per-user file is missing, so its directory is created if needed and
            // the bundled SS.db is copied there; an existing file is never overwritten.
            if (!fi.Exists)
            {
                if (!fi.Directory.Exists)
                    fi.Directory.Create();
                String pathToLocalDB = getLocalDatabaseFile();

                System.IO.File.Copy(pathToLocalDB, fi.FullName);
            }
            return fi.FullName;
        }

        private static string getLocalDatabaseFile()
        {
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            string pathToExe = Path.GetDirectoryName(thisExe.Location);
            pathToExe = Path.Combine(pathToExe, "SS.db");
            return pathToExe;
        }

        /// <summary>
        /// Closes the connection only if it is still open; errors are logged, because an exception
        /// escaping a finalizer ends the process.
        /// </summary>
        ~DBManager()
        {
            try
            {
                if (sqlConn != null && sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }

        #region Transactions

        public void BeginTransaction()
        {
            sqlTran = sqlConn.BeginTransaction();
        }

        /// <summary>
        /// Does nothing without a pending transaction; clearing the field afterwards makes later
        /// commands run outside any transaction.
        /// </summary>
        public void CommitTransaction()
        {
            if (sqlTran != null)
            {
                sqlTran.Commit();
                sqlTran.Dispose();
                sqlTran = null;
            }
        }

        public void RollbackTransaction()
        {
            if (sqlTran != null)
            {
                sqlTran.Rollback();
                sqlTran.Dispose();
                sqlTran = null;
            }
        }
        #endregion

        public IDataReader ExecuteReader(String sqlText)
        {
            return ExecuteReader(sqlText, null);
        }
        /// <summary>
        /// The command is disposed here; the returned reader belongs to the caller, who should
        /// close it.
        /// </summary>
        public IDataReader ExecuteReader(String sqlText, SQLiteParameter[] prms)
        {
            DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            IDataReader dr = cmd.ExecuteReader();
            cmd.Dispose();

            return dr;
        }

        public void ExecuteNonQuery(String sqlText)
        {
            ExecuteNonQuery(sqlText, null);
        }
        public void ExecuteNonQuery(String sqlText, SQLiteParameter[] prms)
        {
            DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            cmd.ExecuteNonQuery();
           
            cmd.Dispose();
        }

        public Object ExecuteScalar(String sqlText)
        {
            return ExecuteScalar(sqlText, null);
        }
        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        public Object ExecuteScalar(String sqlText, SQLiteParameter[] prms)
        {
            DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            Object ret = cmd.ExecuteScalar();
            
            cmd.Dispose();
            return ret;
        }

        private DbCommand SetupCommand(String sqlTxt, CommandType cmdType)
        {
            return SetupCommand(sqlTxt, cmdType, null);
        }
        /// <summary>
        /// Parameters are added in array order and a null array adds none. Attaching sqlTran is
        /// what places the command inside a transaction started by BeginTransaction.
        /// </summary>
        private DbCommand SetupCommand(String sqlTxt, CommandType cmdType, SQLiteParameter[] prms)
        {
            DbCommand cmd = sqlConn.CreateCommand();
            cmd.CommandType = cmdType;
            cmd.CommandText = sqlTxt;
            if (prms != null)
            {
                foreach (SQLiteParameter p in prms)
                    cmd.Parameters.Add(p.Wrap);
            }

            if (sqlTran != null)
            {
                cmd.Transaction = sqlTran;
            }

            return cmd;
        }
    }
}
