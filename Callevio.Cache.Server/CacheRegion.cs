/*
 * Holds one cache region as an in-memory DataTable keyed by string, with fixed columns _key,
 * _expire, _lock, _version and _session plus the columns declared in the schema string. JSON
 * objects are written into rows by matching property names to column names, and rows are read back
 * as JSON. Readers can claim a session lock on each row they read, and a different session cannot
 * then overwrite or remove that row. Named sorted views and compiled extension filters give other
 * ways to pick rows. Two background threads drop expired rows and clear lapsed locks, and every
 * row access runs under lock on the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Callevio.Cache.Server.Interface.Contract;
using ServerResult = Callevio.Cache.Server.Interface.Contract.ServerResult;
using CacheCode = Callevio.Cache.Server.Interface.CacheCode;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Callevio.Cache.Server
{
	public class CacheRegion : IDisposable
	{		
		public string CacheSchema
        {
            get;
            private set;
        }
		
		/// <summary>
		/// The table serves as both the store and the monitor object; the background threads, the
		/// view readers and Release all lock on it.
		/// </summary>
		private DataTable _cache;
		private Thread _trdExpireCache;
		private Thread _trdReleaseLock;
		/// <summary>
		/// Lock length used by ConvertItem when a caller passes zero or a negative number of
		/// seconds.
		/// </summary>
		private int _lockSeconds = 30;
		/// <summary>
		/// Counter raised by each public operation with Interlocked; Statistics reports it.
		/// </summary>
		private long _operation = 0;

        /// <summary>
        /// Named DataViews over _cache that the constructor checked; each view's RowFilter is
        /// rewritten by every view query.
        /// </summary>
        private Dictionary<string, DataView> _views = new Dictionary<string, DataView>();
        /// <summary>
        /// Compiled extension sources, keyed the same as _extensionobjects, which holds the one
        /// IExtension instance made from each source.
        /// </summary>
        private Dictionary<string, Compiler> _extensions = new Dictionary<string, Compiler>();
        private Dictionary<string, object> _extensionobjects = new Dictionary<string, object>();

		public CacheRegion(int cacheLockSeconds, string cacheSchema,
			Dictionary<string, string> cacheViews, Dictionary<string, string> extensions)
		{
			_lockSeconds = cacheLockSeconds;

			_cache = new DataTable();
			List<string> columns = new List<string>();
            // _key is the primary key, so Rows.Contains and Rows.Find take a key string directly.
            _cache.PrimaryKey = new DataColumn[] { _cache.Columns.Add("_key", typeof(string)) };
            _cache.Columns.Add("_expire", typeof(DateTime));
            _cache.Columns.Add("_lock", typeof(DateTime));
            _cache.Columns.Add("_version", typeof(DateTime));
            _cache.Columns.Add("_session", typeof(string));

            CacheSchema = cacheSchema;
            // The schema format is "name;Type#name;Type", for example
            // "name;System.String#age;System.Int32", which adds a string column and an int column.
            foreach (string field in cacheSchema.Split(new char[] {'#'}, StringSplitOptions.RemoveEmptyEntries))
	        {
                string[] f = field.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries without exactly two parts are ignored. The empty catch skips entries
                // whose column cannot be added, such as a type name Type.GetType cannot resolve.
                if (f.Length == 2)
                {
                    try
                    {
                        _cache.Columns.Add(f[0], System.Type.GetType(f[1]));
                        // Names are kept in lower case so the view sort terms below can be checked
                        // without regard to case.
                        columns.Add(f[0].ToLower());
                    }
                    catch
                    {
                    }
                }
            }

            if (cacheViews != null && cacheViews.Count != 0)
            {
                foreach (KeyValuePair<string, string> view in cacheViews)
                {
                    // A view is kept only if each comma-separated term, with asc/desc removed,
                    // names a schema column and appears once. "age desc, name" passes, but "age,
                    // age desc" fails on the repeat and "_expire" fails because the fixed columns
                    // are not in the list.
                    List<string> sorts = new List<string>();
                    bool f = true;
                    foreach (string sort in view.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string s = Regex.Replace(sort.ToLower(), @"\b(asc|desc)\b", string.Empty).Trim();
                        if (!columns.Contains(s))
                        {
                            f = false;
                            break;
                        }
                        if (sorts.Contains(s))
                        {
                            f = false;
                            break;
                        }
                        sorts.Add(s);
                    }

                    if (f)
                    {
                        try
                        {
                            // An invalid Sort string makes DataView throw, and the view is then
                            // dropped without notice.
                            _views.Add(view.Key, new DataView(_cache) { Sort = view.Value });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            if (extensions != null && extensions.Count != 0)
            {
                // Each extension source is compiled under its key, and the first type implementing
                // IExtension that can be instantiated is registered. Sources that fail to compile
                // or have no such type are skipped silently.
                foreach (KeyValuePair<string, string> extension in extensions)
                {
                    try
                    {
                        Compiler c = new Compiler(extension.Key, extension.Value);
                        foreach (Type t in c.Assembly.GetTypes())
                        {
                            if (t.GetInterface("Callevio.Cache.Extension.IExtension", false) != null)
                            {
                                object obj = c.GetInstance(t.Name);
                                if (obj != null)
                                {
                                    _extensionobjects.Add(extension.Key, obj);
                                    _extensions.Add(extension.Key, c);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
			
			_trdExpireCache = new Thread(new ThreadStart(ExpireCache));
			_trdExpireCache.IsBackground = true;
			_trdExpireCache.Start();

            _trdReleaseLock = new Thread(new ThreadStart(ReleaseLock));
            _trdReleaseLock.IsBackground = true;
            _trdReleaseLock.Start();
		}

        /// <summary>
        /// Doubles single quotes so a key fits in a quoted DataTable expression literal: O'Brien
        /// becomes O''Brien.
        /// </summary>
        private static string QuoteKey(string key)
        {
            return key == null ? null : key.Replace("'", "''");
        }
		
		/// <summary>
		/// Every 5 seconds, deletes rows whose _expire time is earlier than now. Errors are
		/// swallowed so the loop keeps running.
		/// </summary>
		private void ExpireCache()
		{
			while (true)
			{
			    try
			    {
                    lock (_cache)
                    {
                        DataRow[] rows = _cache.Select(string.Format("_expire < '{0}'", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        foreach (DataRow row in rows)
                        {
                            _cache.Rows.Remove(row);
                        }
                    }
			    }
			    catch
			    {
			    }
			    finally
			    {
			        Thread.Sleep(5000);
			    }
			}
		}

        /// <summary>
        /// Every second, clears _session on rows whose _lock time has passed. This frees them for
        /// other sessions, but _lock itself is left as it is.
        /// </summary>
        private void ReleaseLock()
        {
            while (true)
            {
                try
                {
                    lock (_cache)
                    {
                        DataRow[] rows = _cache.Select(string.Format("_lock < '{0}'", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        foreach (DataRow row in rows)
                        {
                            row["_session"] = null;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
		{
			// Both loops never end by themselves, so they are stopped here by aborting their
			// threads.
			_trdReleaseLock.Abort();
			_trdExpireCache.Abort();
		}

        /// <summary>
        /// Inserts only when the key is absent and returns false when it already exists, leaving
        /// the existing row untouched. Invalid JSON throws before the lock is taken.
        /// </summary>
        public bool Add(string key, string obj, TimeSpan expire)
		{
			Interlocked.Increment(ref _operation);

			JObject jo = JObject.Parse(obj.ToString());

            lock (_cache)
            {
                DataRow row = _cache.NewRow();
                row["_key"] = key;
                // Copies only the properties that match a column name. A value that cannot be
                // converted to the column type is skipped, and its column stays DBNull.
                foreach (JToken token in jo.Children())
                {
                    JProperty p = (JProperty)token;
                    if (_cache.Columns.Contains(p.Name))
                    {
                        JValue v = p.Value as JValue;
                        try
                        {
                            row[p.Name] = v.Value;
                        }
                        catch
                        {
                        }
                    }
                }

                if (!_cache.Rows.Contains(key))
                {
                    _cache.Rows.Add(row);
                    // The timestamps are written after the JSON copy, so JSON properties with
                    // these names cannot override them. For example, an expire of 10 minutes sets
                    // _expire to now plus 10 minutes.
                    DateTime time = DateTime.Now;
                    row["_expire"] = time.AddTicks(expire.Ticks);
                    row["_version"] = time;
                    return true;
                }
                else
                {
                    return false;
                }
            }			
		}

        public void Set(string key, string obj, TimeSpan expire, bool addIfNotExist)
        {
            SetWithLock(key, obj, expire, null, addIfNotExist);
        }

        /// <summary>
        /// Updates the row when it is unlocked or locked by the same lockSession. Under a lock held
        /// by another session, it does nothing and reports nothing. A missing key is added only
        /// when addIfNotExist is true; otherwise the call is a no-op.
        /// </summary>
        public void SetWithLock(string key, string obj, TimeSpan expire, string lockSession, bool addIfNotExist)
		{
			Interlocked.Increment(ref _operation);
			
			lock (_cache)
			{
                JObject jo = JObject.Parse(obj.ToString());
                
                if (!_cache.Rows.Contains(key))
                {
                    if (addIfNotExist)
                    {
                        DataRow row = _cache.NewRow();
                        row["_key"] = key;
                        foreach (JToken token in jo.Children())
                        {
                            JProperty p = (JProperty)token;
                            if (_cache.Columns.Contains(p.Name))
                            {
                                JValue v = p.Value as JValue;
                                try
                                {
                                    row[p.Name] = v.Value;
                                }
                                catch
                                {
                                }
                            }
                        }
                        DateTime time = DateTime.Now;
                        row["_expire"] = time.AddTicks(expire.Ticks);
                        row["_version"] = time;
                        _cache.Rows.Add(row);
                    }
                }
                else
                {
                    // The key is known to exist at this point, so [0] is the single matching row.
                    DataRow row = _cache.Select(string.Format("_key = '{0}'", QuoteKey(key)))[0];
                    string lockSessionValue = row["_session"] as string;
                    if (string.IsNullOrWhiteSpace(lockSessionValue) ||
                        lockSessionValue == lockSession)
                    {
                        foreach (JToken token in jo.Children())
                        {
                            JProperty p = (JProperty)token;
                            if (_cache.Columns.Contains(p.Name))
                            {
                                JValue v = p.Value as JValue;
                                try
                                {
                                    row[p.Name] = v.Value;
                                }
                                catch
                                {
                                }
                            }
                        }
                        DateTime time = DateTime.Now;
                        row["_expire"] = time.AddTicks(expire.Ticks);
                        // Writing the row does not release its lock; the lock lasts until its time
                        // runs out or the row is removed.
                        row["_version"] = time;
                    }
                }
			}
		}

        /// <summary>
        /// Serialises every column except _key into a JSON object, so the bookkeeping columns are
        /// included too. _version becomes the result time. A row with any nonblank _session yields
        /// only HadBeenLocked, whichever session holds it.
        /// </summary>
        internal ServerResult.GetServerResult ConvertItem(DataRow row, string lockSession, int lockSeconds)
        {
            if (string.IsNullOrWhiteSpace(row["_session"] as string))
            {
                JObject jo = new JObject();
                foreach (DataColumn col in _cache.Columns)
                {
                    if (col.ColumnName != "_key")
                    {
                        jo.Add(col.ColumnName, new JValue(row[col]));
                    }
                }

                // Reading with a session claims the row. With lockSeconds 0 and the default of 30,
                // _lock becomes now plus 30 seconds, and after that ReleaseLock clears the
                // session.
                if (!string.IsNullOrWhiteSpace(lockSession))
                {
                    row["_session"] = lockSession;
                    if (lockSeconds <= 0)
                    {
                        row["_lock"] = DateTime.Now.AddSeconds(_lockSeconds);
                    }
                    else
                    {
                        row["_lock"] = DateTime.Now.AddSeconds(lockSeconds);
                    }
                }

                return new ServerResult.GetServerResult
                {
                    Json = new CacheJson
                    {
                        Data = JsonConvert.SerializeObject(jo),
                        Time = (DateTime)row["_version"]
                    }
                };
            }
            else
            {
                return new ServerResult.GetServerResult
                {
                    Code = CacheCode.HadBeenLocked
                };
            }
        }

        public ServerResult.GetServerResult Get(string key)
        {
            return GetWithLock(key, null, 0);
        }

        /// <summary>
        /// Returns KeyNotExist when no row has the key. With a null lockSession the row is only
        /// read, and it still fails on a locked row.
        /// </summary>
        public ServerResult.GetServerResult GetWithLock(string key, string lockSession, int lockSeconds)
		{
			Interlocked.Increment(ref _operation);
			
			lock (_cache)
			{
				DataRow[] rows = _cache.Select(string.Format("_key = '{0}'", QuoteKey(key)));
				if (rows != null && rows.Length != 0)
                {
                    return ConvertItem(rows[0], lockSession, lockSeconds);
				}
                else
                {
                    return new ServerResult.GetServerResult
                    {
                        Code = CacheCode.KeyNotExist
                    };
                }				
			}
		}

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilter(string filterExpression)
        {
            return GetWithFilterAndLock(filterExpression, null, 0);
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterUsingView(string filterExpression, string view)
        {
            return GetWithFilterAndLockUsingView(filterExpression, view, null, 0);
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndLock(string filterExpression, string lockSession, int lockSeconds)
		{
			Interlocked.Increment(ref _operation);
			
			Dictionary<string, ServerResult.GetServerResult> dic = new Dictionary<string, ServerResult.GetServerResult>();
            lock (_cache)
            {
                // The filter is a DataTable expression passed in unchanged from the caller, so a
                // malformed expression throws out of this call.
                DataRow[] rows = _cache.Select(filterExpression);
                foreach (DataRow row in rows)
                {
                    dic.Add(row["_key"].ToString(), ConvertItem(row, lockSession, lockSeconds));
                }
            }

			return dic;
		}

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndLockUsingView(string filterExpression, string view, string lockSession, int lockSeconds)
        {
            Interlocked.Increment(ref _operation);

            Dictionary<string, ServerResult.GetServerResult> dic = new Dictionary<string, ServerResult.GetServerResult>();
            // An unknown view name returns an empty dictionary rather than throwing.
            if (_views.ContainsKey(view))
            {
                lock (_cache)
                {
                    // RowFilter is set on the shared view object and stays in place until the next
                    // view query replaces it. Results come out in the view's own Sort order.
                    _views[view].RowFilter = filterExpression;
                    foreach (DataRowView rowView in _views[view])
                    {
                        dic.Add(rowView["_key"].ToString(), ConvertItem(rowView.Row, lockSession, lockSeconds));
                    }
                }
            }

            return dic;
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndTop(string filterExpression, int top, string sort)
        {
            return GetWithFilterAndTopAndLock(filterExpression, top, sort, null, 0);
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndTopUsingView(string filterExpression, string view, int top, string sort)
        {
            return GetWithFilterAndTopAndLockUsingView(filterExpression, view, top, sort, null, 0);
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndTopAndLock(string filterExpression, int top, string sort, string lockSession, int lockSeconds)
		{
			Interlocked.Increment(ref _operation);
			
			Dictionary<string, ServerResult.GetServerResult> dic = new Dictionary<string, ServerResult.GetServerResult>();
            lock (_cache)
            {
                // Rows are sorted before Take, so top keeps the first rows in that order. For
                // example, a filter "age > 30", sort "age desc" and top 5 give the five oldest
                // matching rows.
                DataRow[] rows = _cache.Select(filterExpression, sort).Take(top).ToArray();
                foreach (DataRow row in rows)
                {
                    dic.Add(row["_key"].ToString(), ConvertItem(row, lockSession, lockSeconds));
                }
            }

			return dic;
		}

        public Dictionary<string, ServerResult.GetServerResult> GetWithFilterAndTopAndLockUsingView(string filterExpression, string view, int top, string sort, string lockSession, int lockSeconds)
        {
            Interlocked.Increment(ref _operation);

            Dictionary<string, ServerResult.GetServerResult> dic = new Dictionary<string, ServerResult.GetServerResult>();
            if (_views.ContainsKey(view))
            {
                lock (_cache)
                {
                    _views[view].RowFilter = filterExpression;
                    // ToTable copies the filtered rows so they can be sorted by the caller's sort.
                    // The row is then looked up again in _cache by key, so a session lock set by
                    // ConvertItem lands on the real row, not on the copy.
                    foreach (DataRow rowView in _views[view].ToTable().Select("1 = 1", sort).Take(top).ToArray())
                    {
                        dic.Add(rowView["_key"].ToString(), ConvertItem(_cache.Rows.Find(rowView["_key"].ToString()), lockSession, lockSeconds));
                    }
                }
            }

            return dic;
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithExtension(string extensionName, string extensionValue)
        {
            return GetWithExtensionAndLock(extensionName, extensionValue, null, 0);
        }

        public Dictionary<string, ServerResult.GetServerResult> GetWithExtensionAndLock(string extensionName, string extensionValue, string lockSession, int lockSeconds)
        {
            Interlocked.Increment(ref _operation);

            Dictionary<string, ServerResult.GetServerResult> dic = new Dictionary<string, ServerResult.GetServerResult>();
            if (_extensions.ContainsKey(extensionName))
            {
                lock (_cache)
                {
                    foreach (DataRow row in _cache.Rows)
                    {
                        // Runs the extension's public Filter(row, value) method through reflection
                        // on every row, and each row for which it returns true is included.
                        if (_extensions[extensionName].InvokeMethod<bool>(
                            _extensionobjects[extensionName], "Filter", new object[] { row, extensionValue }))
                        {
                            dic.Add(row["_key"].ToString(), ConvertItem(row, lockSession, lockSeconds));
                        }
                    }
                }
            }

            return dic;
        }
		
		public long Count()
		{
			Interlocked.Increment(ref _operation);
			
			lock (_cache)
			{
				return _cache.Rows.Count;
			}
		}

        /// <summary>
        /// Returns the keys of all rows instead of a number.
        /// </summary>
        public List<string> Count2()
        {
            Interlocked.Increment(ref _operation);

            lock (_cache)
            {
                return _cache.AsEnumerable().Select(row => row["_key"] as string).ToList();
            }
        }

        public List<string> Count2WithFilter(string filterExpression)
        {
            Interlocked.Increment(ref _operation);

            lock (_cache)
            {
                return _cache.Select(filterExpression).Select(row => row["_key"].ToString()).ToList();
            }
        }

		public List<string> Count2WithExtension(string extensionName, string extensionValue)
        {
            Interlocked.Increment(ref _operation);

            List<string> list = new List<string>();
            if (_extensions.ContainsKey(extensionName))
            {
                lock (_cache)
                {
                    foreach (DataRow row in _cache.Rows)
                    {
                        if (_extensions[extensionName].InvokeMethod<bool>(
                            _extensionobjects[extensionName], "Filter", new object[] { row, extensionValue }))
                        {
                            list.Add(row["_key"].ToString());
                        }
                    }
                }
            }

            return list;
        }

        public void Remove(string key)
        {
            RemoveWithLock(key, null);
        }

		/// <summary>
		/// Deletes the row when it is unlocked or its _session equals lockSession. A row locked by
		/// another session, or a missing key, is left without any error.
		/// </summary>
		public void RemoveWithLock(string key, string lockSession)
		{
			Interlocked.Increment(ref _operation);
			
			lock (_cache)
			{
				DataRow[] rows = _cache.Select(string.Format("_key = '{0}'", QuoteKey(key)));
				if (rows != null && rows.Length != 0)
				{
					string lockSessionValue = rows[0]["_session"] as string;
					if (string.IsNullOrWhiteSpace(lockSessionValue))
					{
						_cache.Rows.Remove(rows[0]);
					}
					else if (lockSession == rows[0]["_session"].ToString())
					{
						_cache.Rows.Remove(rows[0]);
					}
				}
			}
		}

        /// <summary>
        /// The reported Operation includes this call, because it is the value after the increment.
        /// </summary>
        public CacheStatistics Statistics()
        {
            var stat = new CacheStatistics
                           {
                               Operation = Interlocked.Increment(ref _operation),
                               Schema = CacheSchema,
                               Count = _cache.Rows.Count
                           };

            if (_views.Count != 0)
            {
                // Builds "key;sort#key;sort" and trims the final '#', for example "byAge;age
                // desc#byName;name".
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, DataView> view in _views)
                {
                    builder.Append(view.Key);
                    builder.Append(";");
                    builder.Append(view.Value.Sort);
                    builder.Append("#");
                }
                stat.Views = builder.Remove(builder.Length - 1, 1).ToString();
            }

            if (_extensions.Count != 0)
            {
                stat.Extensions = string.Join("#", _extensions.Keys.ToArray());
            }

            return stat;
        }
		
		/// <summary>
		/// Evicts the given share of rows, earliest _expire first. With 200 rows and 0.25, count is
		/// 50, and the 50 rows due to expire soonest are removed. A percentage of 1 or more makes
		/// count at least the row count, so nothing is removed.
		/// </summary>
		internal void Release(double percentage)
		{
			lock (_cache)
			{
				int count = (int)(_cache.Rows.Count * percentage);
				if (_cache.Rows.Count > count)
				{
					DataRow[] rows = _cache.Select("1 = 1", "_expire asc").Take(count).ToArray();
					foreach (DataRow row in rows)
					{
						_cache.Rows.Remove(row);
					}
				}
			}
		}
    }
}
