/*
 * Opens a SQLite database file found under the user's application-data folder, beside the
 * executing assembly, or at a given path, and sends every query through one shared connection.
 * Each constructor builds a connection string and calls openDatabase, which opens the connection
 * and has DBVersioning check and update the schema, storing the resulting version in DBVersion.
 * Constructor failures are logged and rethrown. The query methods all go through SetupCommand,
 * which adds any parameters and puts the command in the pending transaction. BeginTransaction must
 * come before CommitTransaction or RollbackTransaction, and either of those clears the stored
 * transaction.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Utilities;
using IxreRia.DBUtils;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;


namespace IxreRia.DBUtils
{
	public class DBManager
	{
		
		/// <summary>
		/// The {0} placeholder receives a file path, giving for example "Data Source =
		/// C:\data\SS.db;".
		/// </summary>
		const string SQL_CONN_STRING = "Data Source = {0};";
		SQLiteConnection sqlConn;
		DbTransaction sqlTran;
		
		public DBManager() : this(false)
		{
		}
		
		/// <summary>
		/// Holds -1 until the schema check in openDatabase writes the actual version through its
		/// out argument.
		/// </summary>
		public int DBVersion = -1;
		
		public DBManager(bool useLocal)
		{
			try
			{
				string dbFile;
				
				// The parameterless constructor passes false, so by default the file under the
				// application-data folder is used.
				if(!useLocal)
					dbFile = getDatabaseFile();
				else
					dbFile = getLocalDatabaseFile();

				string newConnString = string.Format(SQL_CONN_STRING, dbFile);
				openDatabase(newConnString);

			}
			catch (Exception ex)
			{
				LogWriter.LogSystem(ex.ToString());
				throw;

			}

		}

		public DBManager(string dbPath)
		{
			try
			{
				string newConnString = string.Format(SQL_CONN_STRING, dbPath);
				openDatabase(newConnString);

			}
			catch (Exception ex)
			{
				LogWriter.LogSystem(ex.ToString());
				throw;

			}
		}

		

		void openDatabase(string dbPath)
		{
			sqlConn = new SQLiteConnection(dbPath);
			sqlConn.Open();
			// A false result throws, so construction fails even though the connection has already
			// been opened; only the finalizer then closes it.
			if (!DBVersioning.CheckAndUpdateDB(sqlConn, out DBVersion))
			{
				throw new ApplicationException("DB structure synchronization failed!");
			}
		}
		
		public static String getWritableDatabaseFileAuto()
		{
			return getDatabaseFile();
		}

		public static string getDatabaseFile()
		{
			string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			FileInfo dbFile = new FileInfo(Path.Combine(rootPath, "SteelSeries/SteelSeries Engine/SS.db"));
			return dbFile.FullName;
		}
		
		public static string getLocalDatabaseFile()
		{
			// The local database is "SS.db" in the directory the executing assembly was loaded
			// from.
			Assembly ass = System.Reflection.Assembly.GetExecutingAssembly();
			string localDir = Path.GetDirectoryName(ass.Location);
			localDir = Path.Combine(localDir, "SS.db");
			return localDir;
		}
		
		~DBManager()
		{
			try
			{
				// Only an open connection is closed; any exception is logged rather than rethrown,
				// so it does not escape the finalizer.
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

	   
		public void BeginTransaction()
		{
			// Commands created after this call are put in this transaction by SetupCommand until
			// it is committed or rolled back.
			sqlTran = sqlConn.BeginTransaction();			
		}

	   public void CommitTransaction()
		{
			// Throws NullReferenceException if no transaction is pending, since sqlTran is null
			// then.
			sqlTran.Commit();
			sqlTran = null;
		}

		public void RollbackTransaction()
		{
			sqlTran.Rollback();
			sqlTran = null;
		}

		public IDataReader ExecuteReader(string sqlText)
		{
			return ExecuteReader(sqlText, null);
		}

		public IDataReader ExecuteReader(string sqlText, SQLiteParameter[] prms)
		{
			DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);


			// The reader is returned still open, and the command is not disposed here.
			return cmd.ExecuteReader();
		}


		public void ExecuteNonQuery(string sqlText)
		{
			ExecuteNonQuery(sqlText, null);
		}

		public void ExecuteNonQuery(string sqlText, SQLiteParameter[] prms)
		{
			DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
			cmd.ExecuteNonQuery();
		}

		public object ExecuteScalar(string sqlText)
		{
			return ExecuteScalar(sqlText, null);
		}

		public object ExecuteScalar(string sqlText, SQLiteParameter[] prms)
		{
			DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
			return cmd.ExecuteScalar();
		}



		private DbCommand SetupCommand(string sqlTxt, CommandType cmdType)
		{
			return SetupCommand(sqlTxt, cmdType, null);
		}

		private DbCommand SetupCommand(string sqlTxt, CommandType cmdType, SQLiteParameter[] prms)
		{

			DbCommand cmd = sqlConn.CreateCommand();
			cmd.CommandType = cmdType;
			cmd.CommandText = sqlTxt;

			if (prms != null)
			{
				foreach (SQLiteParameter prm in prms)
				{
					cmd.Parameters.Add(prm.Wrap);
				}
			}

			// Without a pending transaction the command runs without one.
			if (sqlTran != null)
			{
				cmd.Transaction = sqlTran;
			}

			return cmd;

		}
	}
}
