using System;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;

namespace System.Data.SQLite  {
	
	/// <summary>
	/// Forwards every member to the wrapped Mono reader. Nothing here converts values, so types and
	/// nulls behave exactly as the Mono reader reports them.
	/// </summary>
	public class SQLiteDataReader : Data.Common.DbDataReader
	{
		Mono.Data.Sqlite.SqliteDataReader wrap;
		
		/// <summary>
		/// The reader is stored as given. A null here surfaces later as a NullReferenceException on
		/// the first member call.
		/// </summary>
		public SQLiteDataReader(Mono.Data.Sqlite.SqliteDataReader wrap)
		{
			this.wrap = wrap;
		}
		
		public override void Close()
		{
			wrap.Close();
		}
		
		public override int Depth
		{
			get { return wrap.Depth; }
		}
		
		public override int FieldCount
		{
			get { return wrap.FieldCount; }
		}
		public override bool GetBoolean (int i)
		{
			return wrap.GetBoolean(i);
		}
		
		public override byte GetByte(int i)
		{
			return wrap.GetByte(i);
		}
		
		public override long GetBytes (int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return wrap.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		}
		
		public override char GetChar(int i)
		{
			return wrap.GetChar(i);
		}
		
		public override long GetChars (int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return wrap.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		}
		
		public override string GetDataTypeName(int i)
		{
			return wrap.GetDataTypeName(i);
		}
		
		public override DateTime GetDateTime(int i)
		{
			return wrap.GetDateTime(i);
		}
		
		public override decimal GetDecimal(int i)
		{
			return wrap.GetDecimal(i);
		}
		
		public override double GetDouble(int i)
		{
			return wrap.GetDouble(i);
		}
		
		public override System.Collections.IEnumerator GetEnumerator()
		{
			return wrap.GetEnumerator();
		}
		
		public override Type GetFieldType(int i)
		{
			return wrap.GetFieldType(i);
		}
		
		public override float GetFloat(int i)
		{
			return wrap.GetFloat(i);
		}
		
		public override Guid GetGuid(int i)
		{
			return wrap.GetGuid(i);
		}
		
		public override short GetInt16(int i)
		{
			return wrap.GetInt16(i);
		}
		
		public override int GetInt32(int i)
		{
			return wrap.GetInt32(i);
		}
		
		public override long GetInt64(int i)
		{
			return wrap.GetInt64(i);
		}
		
		public override string GetName(int i)
		{
			return wrap.GetName(i);
		}
		
		public override int GetOrdinal(string name)
		{
			return wrap.GetOrdinal(name);
		}
		
		public override DataTable GetSchemaTable()
		{
			return wrap.GetSchemaTable();
		}
		
		public override string GetString(int i)
		{
			return wrap.GetString(i);
		}
		
		public override object GetValue(int i)
		{
			return wrap.GetValue(i);
		}
		
		public override int GetValues(object[] values)
		{
			return wrap.GetValues(values);
		}
		
		public override bool HasRows
		{
			get { return wrap.HasRows; }
		}
		
		public override bool IsClosed
		{
			get { return wrap.IsClosed; }
		}
		
		public override bool IsDBNull(int i)
		{
			return wrap.IsDBNull(i);
		}
		
		public override bool NextResult()
		{
			return wrap.NextResult();
		}
		
		public override bool Read()
		{
			return wrap.Read();
		}
		
		public override int RecordsAffected
		{
			get { return wrap.RecordsAffected; }
		}
		
		
		public override object this [int i]
		{
			get { return wrap[i]; }
		}
		
		public override object this [string name]
		{
			get { return wrap[name]; }
		}
		
		public override int VisibleFieldCount
		{
			get { return wrap.VisibleFieldCount; }
		}
		
	}
	
	public class SQLiteConnection : Data.Common.DbConnection
	{
		Mono.Data.Sqlite.SqliteConnection wrap;
		
		public event EventHandler RollBack;
		
		public event Mono.Data.Sqlite.SQLiteUpdateEventHandler Update;
		
		public SQLiteConnection(Mono.Data.Sqlite.SqliteConnection wrap)
		{
			this.wrap = wrap;
			// Subscribing here forwards the wrapped connection's events to this wrapper's
			// subscribers. Through these handlers, the wrapped connection also keeps a reference
			// to this wrapper.
			wrap.RollBack += wrap_RollBack;
			wrap.Update += wrap_Update;
		}
		
		/// <summary>
		/// Chains to the wrapping constructor so a connection built from a string gets the same
		/// event forwarding.
		/// </summary>
		public SQLiteConnection(string connString) : this(new Mono.Data.Sqlite.SqliteConnection(connString))
		{
		}
		
		
		public  Mono.Data.Sqlite.SqliteConnection Wrap
		{
			get { return wrap; }
		}
		
		void wrap_Update(object sender, Mono.Data.Sqlite.UpdateEventArgs e)
		{
			// The handler passes the Mono connection's sender unchanged, so subscribers see the
			// Mono connection, not this wrapper. With no subscribers the event is dropped.
			if (Update != null)
				Update (sender, e);
		}
		
		void wrap_RollBack(object sender, EventArgs e)
		{
			// Same forwarding rule as Update: the sender is the wrapped connection, and nothing
			// happens when no handler is attached.
			if (RollBack != null)
				RollBack(sender, e);
		}
		
		public override void ChangeDatabase(string databaseName)
		{
			wrap.ChangeDatabase(databaseName);
		}
		
		public override void Close()
		{
			wrap.Close();
		}
		
		public override string ConnectionString
		{
			get { return wrap.ConnectionString; }
			set { wrap.ConnectionString = value; }
		}
		
		public override string Database
		{
			get { return wrap.Database; }
		}
		
		public override string DataSource
		{
			get { return wrap.DataSource; }
		}
		
		public override void EnlistTransaction (Transactions.Transaction transaction)
		{
			wrap.EnlistTransaction(transaction);
		}
		
		public override DataTable GetSchema(string collectionName)
		{
			return wrap.GetSchema(collectionName);
		}
		
		public override DataTable GetSchema()
		{
			return wrap.GetSchema();
		}
		
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			return wrap.GetSchema(collectionName, restrictionValues);
		}
		
		public override void Open()
		{
			wrap.Open();
		}
		
		public override string ServerVersion
		{
			get { return wrap.ServerVersion; }
		}
		
		public override ConnectionState State
		{
			get { return wrap.State; }
		}
		
		/// <summary>
		/// Returns the Mono transaction itself, not a SQLiteTransaction. Callers casting the result
		/// to SQLiteTransaction will get an InvalidCastException.
		/// </summary>
		protected override Data.Common.DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return wrap.BeginTransaction(isolationLevel);
		}
		
		/// <summary>
		/// Returns the Mono command itself, not a SQLiteCommand, so callers receive the Mono type.
		/// </summary>
		protected override Data.Common.DbCommand CreateDbCommand()
		{
			return wrap.CreateCommand();
		}
	}
	
	public class SQLiteTransaction : Data.Common.DbTransaction, IDisposable
	{
		Mono.Data.Sqlite.SqliteTransaction wrap;
		
		
		public SQLiteTransaction(Mono.Data.Sqlite.SqliteTransaction wrap)
		{
			this.wrap = wrap;
		}
		
		public  Mono.Data.Sqlite.SqliteTransaction Wrap
		{
			get { return wrap; }
		}
		
		public override void Commit()
		{
			wrap.Commit();
		}
		
		public override IsolationLevel IsolationLevel
		{
			get { return wrap.IsolationLevel; }
		}
		
		public override void Rollback()
		{
			wrap.Rollback();
		}
		
		/// <summary>
		/// 'new' hides the base Dispose rather than overriding it. This method runs only when the
		/// static type is SQLiteTransaction; a using block over a DbTransaction variable calls the
		/// base Dispose instead.
		/// </summary>
		public new void Dispose()
		{
			if (wrap != null)
			{
				wrap.Dispose();
				// Clearing the field makes a second Dispose a no-op. Afterwards Commit, Rollback,
				// IsolationLevel and Connection throw NullReferenceException.
				wrap = null;
			}
		}
		
		protected override Data.Common.DbConnection DbConnection
		{
			// Hands back the Mono connection, not a SQLiteConnection wrapper.
			get { return wrap.Connection; }
		}
	}
	
	
	public class SQLiteParameter : Data.Common.DbParameter
	{
		Mono.Data.Sqlite.SqliteParameter wrap;
		
		public SQLiteParameter()
		{
			wrap = new Mono.Data.Sqlite.SqliteParameter();
		}
		
		/// <summary>
		/// The key and value go straight to the Mono parameter, so naming rules such as a prefix
		/// are whatever that type applies.
		/// </summary>
		public SQLiteParameter(string key, object val)
		{
			wrap = new Mono.Data.Sqlite.SqliteParameter(key, val);
		}
		
		public SQLiteParameter(Mono.Data.Sqlite.SqliteParameter wrap)
		{
			this.wrap = wrap;
		}
		
		public  Mono.Data.Sqlite.SqliteParameter Wrap
		{
			get { return wrap; }
		}
		
		public override DbType DbType
		{
			get { return wrap.DbType; }
			set { wrap.DbType = value; }
		}
		
		public override ParameterDirection Direction
		{
			get { return wrap.Direction; }
			set { wrap.Direction = value; }
		}
		
		public override bool IsNullable
		{
			get { return wrap.IsNullable; }
			set { wrap.IsNullable = value;}
		}
		
		public override string ParameterName
		{
			get { return wrap.ParameterName; }
			set { wrap.ParameterName = value; }
		}
		
		public override void ResetDbType()
		{
			wrap.ResetDbType();
		}
		
		public override int Size
		{
			get { return wrap.Size; }
			set { wrap.Size = value; }
		}
		
		public override string SourceColumn
		{
			get { return wrap.SourceColumn; }
			set { wrap.SourceColumn = value; }
		}
		
		public override bool SourceColumnNullMapping
		{
			get { return wrap.SourceColumnNullMapping; }
			set { wrap.SourceColumnNullMapping = value; }
		}
		public override DataRowVersion SourceVersion
		{
			get { return  wrap.SourceVersion; }
			set { wrap.SourceVersion = value; }
		}
		
		public override object Value
		{
			get { return  wrap.Value; }
			set { wrap.Value = value; }
		}
		
	}
	
	public class SQLiteCommand : Data.Common.DbCommand
	{
		Mono.Data.Sqlite.SqliteCommand wrap;
		
		
		public SQLiteCommand(Mono.Data.Sqlite.SqliteCommand wrap)
		{
			this.wrap = wrap;
		}
		
		public override void Cancel()
		{
			wrap.Cancel();
		}
		public override string CommandText
		{
			get { return wrap.CommandText; }
			set { wrap.CommandText = value; }
		}
		
		public override int CommandTimeout
		{
			get { return wrap.CommandTimeout; }
			set { wrap.CommandTimeout = value; }
		}
		
		public override CommandType CommandType
		{
			get { return wrap.CommandType; }
			set { wrap.CommandType = value; }
		}
		
		/// <summary>
		/// Parameters created this way are Mono parameters and are not wrapped in SQLiteParameter.
		/// </summary>
		protected override Data.Common.DbParameter CreateDbParameter()
		{
			return wrap.CreateParameter();
		}
		
		protected override Data.Common.DbConnection DbConnection
		{
			get { return wrap.Connection; }
			// Only the connection types accepted by GetSqliteConn can be assigned here.
			set { wrap.Connection = GetSqliteConn(value); }
		}
		
		/// <summary>
		/// Accepts either a raw Mono connection or this layer's wrapper, which is unwrapped through
		/// Wrap. A null value fails both type tests, so assigning null throws
		/// NotSupportedException, as does any other provider's connection.
		/// </summary>
		Mono.Data.Sqlite.SqliteConnection GetSqliteConn(Common.DbConnection value)
		{
			if (value is Mono.Data.Sqlite.SqliteConnection)
				return (Mono.Data.Sqlite.SqliteConnection)value;
			
			if (value is SQLiteConnection)
				return ((SQLiteConnection)value).Wrap;
			
			throw new NotSupportedException();
		}
		
		protected override Data.Common.DbParameterCollection DbParameterCollection
		{
			// Exposes the Mono collection directly, so it holds Mono parameters.
			get { return wrap.Parameters; }
		}
		
		protected override  Data.Common.DbTransaction DbTransaction
		{
			get { return wrap.Transaction; }
			// Same rule as the Connection setter: null or any foreign transaction type throws
			// NotSupportedException.
			set { wrap.Transaction = ExtractTransaction(value); }
		}
		
		/// <summary>
		/// A SQLiteTransaction that has been disposed yields a null Wrap, and that null is passed
		/// on to the command.
		/// </summary>
		Mono.Data.Sqlite.SqliteTransaction ExtractTransaction(Common.DbTransaction value)
		{
			if (value is  Mono.Data.Sqlite.SqliteTransaction)
				return (Mono.Data.Sqlite.SqliteTransaction)value;
			
			if (value is SQLiteTransaction)
				return ((SQLiteTransaction)value).Wrap;
			
			throw new NotSupportedException();
		}
		
		public override bool DesignTimeVisible
		{
			get { return wrap.DesignTimeVisible; }
			set { wrap.DesignTimeVisible = value; }
		}
		
		/// <summary>
		/// Returns the Mono reader, not a SQLiteDataReader.
		/// </summary>
		protected override  Data.Common.DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return wrap.ExecuteReader(behavior);
		}
		
		public override int ExecuteNonQuery()
		{
			return wrap.ExecuteNonQuery();
		}
		
		public override object ExecuteScalar()
		{
			return wrap.ExecuteScalar();
		}
		
		public override void Prepare()
		{
			wrap.Prepare();
		}
		
		public override UpdateRowSource UpdatedRowSource
		{
			get { return wrap.UpdatedRowSource; }
			set { wrap.UpdatedRowSource = value; }
		}

	}
}

// Placeholders of SharpZipLib types; the build takes the real SharpZipLib package instead.
#if WINDOWS_SHARPZIPLIB_PLACEHOLDERS
namespace ICSharpCode.SharpZipLib.Zip
{
	public class Test
	{
		
	}
}

namespace ICSharpCode.SharpZipLib.Core
{
	public class Test2
	{
		
	}
}

namespace ICSharpCode.SharpZipLib.GZip
{
	/// <summary>
	/// Every constructor throws, so no instance can ever exist. Deriving from MemoryStream only
	/// lets calling code that expects a stream compile.
	/// </summary>
	public class GZipInputStream : MemoryStream
	{
		public GZipInputStream(object g)
		{
			// Always throws, whatever the argument.
			throw new global::System.NotSupportedException();
		}

		public GZipInputStream(string fileName)
		{
			throw new global::System.NotSupportedException();
		}
	}
}

namespace ICSharpCode.SharpZipLib.Zip
{
	public class ZipInputStream : MemoryStream
	{
		public ZipInputStream(object g)
		{
			throw new global::System.NotSupportedException();
		}

		/// <summary>
		/// Unreachable in practice, since the constructor always throws first.
		/// </summary>
		public ZipEntry GetNextEntry ()
		{
			throw new global::System.NotSupportedException();
		}
	}


}

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Plain data holder. The fields have no behaviour and nothing in this layer ever fills them.
	/// </summary>
	public class ZipEntry : MemoryStream
	{
		public string Name;
		public bool IsDirectory;
		public long Size;
	}
}

namespace ICSharpCode.SharpZipLib.Zip
{
	public class StreamUtils
	{
		/// <summary>
		/// Always throws NotSupportedException, so no data is copied into msOut.
		/// </summary>
		public static void Copy(ZipInputStream zipInputStream, MemoryStream msOut, byte[] par1)
		{
			throw new global::System.NotSupportedException();
		}
	}
}
#endif
