/*
 * Pairs a database version number with a list of item versions and exposes both as read-only
 * properties; the list is stored by reference, so later changes to it still show through Items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IxreRia.DBUtils
{
	[Serializable()]
	public class DBMetadata
	{
		private readonly int _dbVersion;
		private readonly List<ItemVersion> _items;
		
		 public DBMetadata(int dbVersion, List<ItemVersion> items)
		{
			_dbVersion = dbVersion;
			_items = items;
		}
		 
		 public int DbVersion
		 {
		 	get { return _dbVersion;}
		 }
		 
		 public List<ItemVersion> Items
		 {
		 	get{return _items; }
		 }
		
	}
	

}
