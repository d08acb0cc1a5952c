/*
 * Client side of a replicated cache: each public operation works out which servers hold a region,
 * makes the same remote call on all of them in parallel, and folds their byte replies into one
 * result object. MapRegion picks the server subset from the RAIM mode and a byte sum of the region
 * name, and caches each choice in _regionMaps under a lock. Writes first copy an object down to
 * its [CacheMember] properties through CloneCacheObject and send that copy as JSON. Reads hand
 * each server's answer to a ProcessGet overload, which keeps the copy with the latest Time. Each
 * parallel worker locks the shared result object before touching it, and every operation returns
 * only after all its server calls have ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Callevio.Cache.Server.Interface;
using Callevio.Cache.Server.Interface.Contract;
using Callevio.Cache.Server.Interface.Contract.ClientResult;
using Callevio.Cache.Server.Interface.Contract.ServerResult;
using Callevio.Cache.Client.Enum;
using System.Net;

namespace Callevio.Cache.Client
{
    /// <summary>
    /// Holds the server list and the distribution mode for the lifetime of the instance. Both have
    /// private setters and are assigned only in the constructor, which keeps the region mappings
    /// cached in _regionMaps consistent with the current list.
    /// </summary>
    public class CacheClient : IDisposable
    {
        /// <summary>
        /// Maps a region name to the server subset MapRegion chose for it. It is guarded by locking
        /// the dictionary itself, because several threads may call operations on one client at
        /// once.
        /// </summary>
        private Dictionary<string, string[]> _regionMaps;

        /// <summary>
        /// Endpoint strings handed to WcfHelper one by one. Position matters: MapRegion picks
        /// servers by index, so reordering this array sends regions to other servers.
        /// </summary>
        public string[] Servers { get; private set; }

        /// <summary>
        /// Sets how many servers MapRegion assigns to a region: all of them for Mode1, one for
        /// Mode3, two neighbouring ones for Mode5 and three for Mode5Plus.
        /// </summary>
        public RAIM Mode { get; private set; }

        /// <summary>
        /// servers is not checked. It should be non-empty, because with an empty array Mode3 and
        /// Mode5 reach a modulo by zero in MapRegion, and under Mode1 the operations contact
        /// nobody.
        /// </summary>
        public CacheClient(string[] servers, RAIM mode)
        {
            // ServicePointManager settings are process-wide, so each new client resets them for
            // all HTTP traffic in the process. The limit of 1024 concurrent connections per
            // endpoint lets the parallel fan-out keep many calls open at once.
            ServicePointManager.DefaultConnectionLimit = 1024;
            // Idle pooled connections are closed after 60 * 1000 = 60000 milliseconds, which is
            // one minute.
            ServicePointManager.MaxServicePointIdleTime = 60 * 1000;
            Servers = servers;
            Mode = mode;
            // Starts empty, and MapRegion fills it lazily the first time each region is used.
            _regionMaps = new Dictionary<string, string[]>();
        }

        /// <summary>
        /// Builds the schema string that Create sends to the servers: name;type pairs joined by
        /// '#'. For example, a [CacheContract] class with [CacheMember] properties int Id and
        /// string Name gives "Id;System.Int32#Name;System.String". It returns null for a value
        /// type, for a type without CacheContract, or for one with no supported member.
        /// </summary>
        public static string GetSchema(Type type)
        {
            // The attribute lookup passes inherit as true, so a CacheContract placed on a base
            // class also qualifies a derived type.
            if (!type.IsClass || type.GetCustomAttributes(typeof(Callevio.Cache.Client.Attribute.CacheContract), true).Length == 0)
                return null;

            var bld = new StringBuilder();

            // Entries appear in the order reflection returns the properties, and that order
            // becomes the order of the pairs in the schema.
            foreach (System.Reflection.PropertyInfo pi in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty))
            {
                // A property without CacheMember is skipped entirely, even if its type is
                // supported.
                if (pi.GetCustomAttributes(typeof(Callevio.Cache.Client.Attribute.CacheMember), true).Length != 0)
                {
                    // A nullable property is written under the name of its underlying type, so int
                    // and int? both become System.Int32 and the schema does not carry nullability.
                    // A CacheMember property whose type is not in this chain, such as Guid or a
                    // nested class, adds nothing and raises no error.
                    if (pi.PropertyType == typeof(Boolean) || pi.PropertyType == typeof(Boolean?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Boolean#");
                    }
                    else if (pi.PropertyType == typeof(Byte) || pi.PropertyType == typeof(Byte?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Byte#");
                    }
                    else if (pi.PropertyType == typeof(Char) || pi.PropertyType == typeof(Char?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Char#");
                    }
                    else if (pi.PropertyType == typeof(DateTime) || pi.PropertyType == typeof(DateTime?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.DateTime#");
                    }
                    else if (pi.PropertyType == typeof(Decimal) || pi.PropertyType == typeof(Decimal?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Decimal#");
                    }
                    else if (pi.PropertyType == typeof(Double) || pi.PropertyType == typeof(Double?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Double#");
                    }
                    else if (pi.PropertyType == typeof(Int16) || pi.PropertyType == typeof(Int16?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Int16#");
                    }
                    else if (pi.PropertyType == typeof(Int32) || pi.PropertyType == typeof(Int32?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Int32#");
                    }
                    else if (pi.PropertyType == typeof(Int64) || pi.PropertyType == typeof(Int64?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Int64#");
                    }
                    else if (pi.PropertyType == typeof(SByte) || pi.PropertyType == typeof(SByte?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.SByte#");
                    }
                    else if (pi.PropertyType == typeof(Single) || pi.PropertyType == typeof(Single?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.Single#");
                    }
                    else if (pi.PropertyType == typeof(String))
                    {
                        // String is a reference type with no nullable form, so only the one type
                        // is tested in this branch.
                        bld.Append(pi.Name);
                        bld.Append(";System.String#");
                    }
                    else if (pi.PropertyType == typeof(TimeSpan) || pi.PropertyType == typeof(TimeSpan?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.TimeSpan#");
                    }
                    else if (pi.PropertyType == typeof(UInt16) || pi.PropertyType == typeof(UInt16?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.UInt16#");
                    }
                    else if (pi.PropertyType == typeof(UInt32) || pi.PropertyType == typeof(UInt32?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.UInt32#");
                    }
                    else if (pi.PropertyType == typeof(UInt64) || pi.PropertyType == typeof(UInt64?))
                    {
                        bld.Append(pi.Name);
                        bld.Append(";System.UInt64#");
                    }
                }
            }

            // With no supported member the method returns null rather than an empty string; the
            // Type overload of Create treats both null and whitespace as failure.
            if (bld.Length == 0)
                return null;

            // Every entry ends with '#', so only the trailing separator is dropped:
            // "Id;System.Int32#" becomes "Id;System.Int32".
            return bld.Remove(bld.Length - 1, 1).ToString();
        }

        /// <summary>
        /// Returns the servers that hold a region. For the other modes, the region name is encoded
        /// as UTF-16 and its bytes are summed. The sum modulo the server count gives a start index,
        /// and the replicas are the following indexes, wrapping to 0. The result is cached per
        /// region so the sum is computed once.
        /// </summary>
        internal string[] MapRegion(string region)
        {
            // Mode1 and a one-server list get the Servers array itself, not a copy, and nothing is
            // cached for them.
            if (Mode == RAIM.Mode1 || this.Servers.Length == 1)
                return this.Servers;

            // The lock covers both the lookup and the insert. Without it, two threads mapping a
            // new region could both reach Add, and Dictionary.Add throws on the second insert of
            // the same key.
            lock (_regionMaps)
            {
                // A null region throws here, because Dictionary does not accept null keys. The
                // Mode1 and single-server path above returns before this check.
                if (_regionMaps.ContainsKey(region))
                    return _regionMaps [region];
            
                // This is a plain byte sum, not a hash, so anagrams such as "ab" and "ba" sum to
                // the same value and land on the same servers.
                long sum = 0;
            
                // Encoding.Unicode is UTF-16 little-endian, so "ab" gives the bytes 0x61 0x00 0x62
                // 0x00 and a sum of 97 + 98 = 195. An empty region sums to 0 and maps to index 0.
                foreach(byte b in Encoding.Unicode.GetBytes(region))
                {
                    sum += b;
                }

                if (Mode == RAIM.Mode3)
                {
                    // With 4 servers, 195 % 4 = 3, so region "ab" is held only by Servers[3].
                    long pos = sum % this.Servers.LongLength;
                    string[] servers = new string[] { this.Servers [pos] };
                    _regionMaps.Add(region, servers);
                
                    return servers;
                }

                if (Mode == RAIM.Mode5)
                {
                    long pos = sum % this.Servers.LongLength;
                    // This takes the next index with wrap-around. With 4 servers and pos 3, pos2
                    // is 0, giving Servers[3] and Servers[0]. The list has at least two servers on
                    // this path, so the two indexes always differ.
                    long pos2 = (pos + 1) == this.Servers.LongLength ? 0 : pos + 1;
                
                    string[] servers = new string[] { this.Servers [pos], this.Servers [pos2] };
                    _regionMaps.Add(region, servers);
                
                    return servers;
                }

                if (Mode == RAIM.Mode5Plus)
                {
                    // With three or fewer servers, every server holds the region, and the Servers
                    // array itself is cached and returned.
                    if (this.Servers.Length <= 3)
                    {
                        _regionMaps.Add(region, this.Servers);
                        return this.Servers;
                    }
                
                    long pos = sum % this.Servers.LongLength;
                    long pos2 = (pos + 1) == this.Servers.LongLength ? 0 : pos + 1;
                    // This is the Mode5 wrap taken one step further. With 4 servers and pos 3, the
                    // set is indexes 3, 0 and 1. Four or more servers keep the three indexes
                    // distinct.
                    long pos3 = (pos2 + 1) == this.Servers.LongLength ? 0 : pos2 + 1;
                
                    string[] servers = new string[] { this.Servers [pos], this.Servers [pos2], this.Servers [pos3] };
                    _regionMaps.Add(region, servers);

                    return servers;
                }
            
                // Any mode not handled above gets an empty list, which is not cached, and
                // operations on the region then contact no server.
                return new string[] { };
            }
        }

        /// <summary>
        /// Makes a new instance of obj's type holding only its [CacheMember] property values. Every
        /// other property keeps whatever the parameterless constructor gives it, so the JSON later
        /// built from the copy carries those defaults instead of the caller's values. It returns
        /// null under the same contract test as GetSchema. The copy is made by assignment, so
        /// reference-typed values are shared with obj.
        /// </summary>
        internal object CloneCacheObject(object obj)
        {
            // obj must not be null, since calling GetType on null throws NullReferenceException
            // before any check runs.
            Type t = obj.GetType();

            if (!t.IsClass || t.GetCustomAttributes(typeof(Callevio.Cache.Client.Attribute.CacheContract), true).Length == 0)
                return null;

            // The type needs a public parameterless constructor; otherwise
            // Activator.CreateInstance throws MissingMethodException, which Add and Set do not
            // catch.
            object o = Activator.CreateInstance(t);

            foreach (System.Reflection.PropertyInfo pi in t.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty))
            {
                if (pi.GetCustomAttributes(typeof(Callevio.Cache.Client.Attribute.CacheMember), true).Length != 0)
                {
                    // Unlike GetSchema, this copies CacheMember properties of any type, including
                    // ones that GetSchema leaves out of the schema.
                    pi.SetValue(o, pi.GetValue(obj, null), null);
                }
            }
            
            return o;
        }

        /// <summary>
        /// Folds one server's answer to a single-key read into clientResult; callers hold the lock
        /// on clientResult. The first OK answer fills Object, and a later one replaces it only if
        /// its Time is non-null and strictly later. Because servers answer in parallel, which of
        /// two copies with equal Time is kept depends on arrival order.
        /// </summary>
        internal void ProcessGet<T>(string server, GetClientResult<T, GetServerResult> clientResult, GetServerResult serverResult)
        {
            if (serverResult.Code == CacheCode.OK)
            {
                // If the stored copy's Time is null, the lifted > comparison is false, so a stored
                // copy without a Time is never replaced by a later answer.
                if (clientResult.Object == null || (serverResult.Json.Time != null && serverResult.Json.Time > clientResult.Object.Time))
                {
                    // For T equal to string, the payload text is kept as it is through
                    // Convert.ChangeType instead of being parsed as JSON. Every other T is
                    // deserialized with Json.NET.
                    if (typeof(T).Equals(typeof(string)))
                    {
                        clientResult.Object = new CacheObject<T> { Data = (T)Convert.ChangeType(serverResult.Json.Data, typeof(T)), Time = serverResult.Json.Time };
                    }
                    else
                    {
                        clientResult.Object = new CacheObject<T> { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serverResult.Json.Data), Time = serverResult.Json.Time };
                    }
                }

                // An OK answer is recorded under its server name, whether or not its copy was
                // kept.
                clientResult.ServerResults.Add(server, serverResult);
            }
            else if (serverResult.Code == CacheCode.KeyNotExist || serverResult.Code == CacheCode.RegionNotExist)
            {
                // A missing key or region is treated as an ordinary answer: it is recorded and
                // leaves Object untouched, so Object stays null when no server had the key.
                clientResult.ServerResults.Add(server, serverResult);
            }
            else
            {
                // Every Get method shown assigns HasError again after all servers finish, so the
                // value written here does not reach the result they return.
                clientResult.HasError = false;
                clientResult.ServerResults.Add(server, serverResult);
            }
        }

        /// <summary>
        /// Merges a filter answer key by key across servers. The first copy seen for a key is kept
        /// whatever its Time. After that, only a copy with a non-null, strictly later Time replaces
        /// it. Entries not answered "#_ok", such as a row locked by another session, are left
        /// out. Callers hold the lock on clientResult.
        /// </summary>
        internal void ProcessGet<T>(string server, GetWithFilterClientResult<T, GetWithFilterServerResult> clientResult, GetWithFilterServerResult serverResult)
        {
            // Only the entries of an OK answer are merged. The answer itself is not added to
            // ServerResults, so ServerResults ends up listing only servers that lacked the region,
            // answered with another code, or threw in the caller.
            if (serverResult.Code == CacheCode.OK)
            {
                foreach (KeyValuePair<string, GetServerResult> res in serverResult.Jsons)
                {
                    // Each entry's own code is checked, so one bad entry drops only that key and
                    // the server's other entries are still merged.
                    if (res.Value.Code != CacheCode.OK) continue;
                    if (clientResult.Objects.ContainsKey(res.Key))
                    {
                        // Only strictly later copies win, so equal Times keep the copy that
                        // arrived first. For example, copies of one key with Times T1 < T2 leave
                        // the T2 copy, whichever server answered first.
                        if (res.Value.Json.Time != null && res.Value.Json.Time > clientResult.Objects[res.Key].Time)
                        {
                            if (typeof(T).Equals(typeof(string)))
                            {
                                clientResult.Objects[res.Key] = new CacheObject<T> { Data = (T)Convert.ChangeType(res.Value.Json.Data, typeof(T)), Time = res.Value.Json.Time };
                            }
                            else
                            {
                                clientResult.Objects[res.Key] = new CacheObject<T> { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(res.Value.Json.Data), Time = res.Value.Json.Time };
                            }
                        }
                    }
                    else
                    {
                        // The key is absent on this path, so the indexer in the string branch and
                        // Add in the other branch both insert a new entry.
                        if (typeof(T).Equals(typeof(string)))
                        {
                            clientResult.Objects[res.Key] = new CacheObject<T> { Data = (T)Convert.ChangeType(res.Value.Json.Data, typeof(T)), Time = res.Value.Json.Time };
                        }
                        else
                        {
                            clientResult.Objects.Add(res.Key, new CacheObject<T> { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(res.Value.Json.Data), Time = res.Value.Json.Time });
                        }
                    }
                }
            }
            else if (serverResult.Code == CacheCode.RegionNotExist)
            {
                // A region missing on this server is recorded and contributes no objects.
                clientResult.ServerResults.Add(server, serverResult);
            }
            else
            {
                // As in the single-key overload, the calling methods reassign HasError once the
                // fan-out is done.
                clientResult.HasError = false;
                clientResult.ServerResults.Add(server, serverResult);
            }
        }

        /// <summary>
        /// Merges extension-lookup answers key by key with the same rules as the filter overload
        /// above; only the result types differ, so the two merge loops match line for line. Callers
        /// hold the lock on clientResult.
        /// </summary>
        internal void ProcessGet<T>(string server, GetWithExtensionClientResult<T, GetWithExtensionServerResult> clientResult, GetWithExtensionServerResult serverResult)
        {
            if (serverResult.Code == CacheCode.OK)
            {
                foreach (KeyValuePair<string, GetServerResult> res in serverResult.Jsons)
                {
                    // Entries whose own code is not OK are skipped without affecting the other
                    // keys in the same answer.
                    if (res.Value.Code != CacheCode.OK) continue;
                    if (clientResult.Objects.ContainsKey(res.Key))
                    {
                        // A replacement needs a non-null Time strictly greater than the stored
                        // one; a tie keeps the earlier arrival.
                        if (res.Value.Json.Time != null && res.Value.Json.Time > clientResult.Objects[res.Key].Time)
                        {
                            if (typeof(T).Equals(typeof(string)))
                            {
                                clientResult.Objects[res.Key] = new CacheObject<T> { Data = (T)Convert.ChangeType(res.Value.Json.Data, typeof(T)), Time = res.Value.Json.Time };
                            }
                            else
                            {
                                clientResult.Objects[res.Key] = new CacheObject<T> { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(res.Value.Json.Data), Time = res.Value.Json.Time };
                            }
                        }
                    }
                    else
                    {
                        // The key is new here, so the string branch's indexer and the other
                        // branch's Add both insert.
                        if (typeof(T).Equals(typeof(string)))
                        {
                            clientResult.Objects[res.Key] = new CacheObject<T> { Data = (T)Convert.ChangeType(res.Value.Json.Data, typeof(T)), Time = res.Value.Json.Time };
                        }
                        else
                        {
                            clientResult.Objects.Add(res.Key, new CacheObject<T> { Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(res.Value.Json.Data), Time = res.Value.Json.Time });
                        }
                    }
                }
            }
            else if (serverResult.Code == CacheCode.RegionNotExist)
            {
                // A server without the region is recorded and adds no objects.
                clientResult.ServerResults.Add(server, serverResult);
            }
            else
            {
                // The extension lookup methods assign HasError from their own allerror flag after
                // this runs.
                clientResult.HasError = false;
                clientResult.ServerResults.Add(server, serverResult);
            }
        }

        #region PUBLIC | CLIENT SIDE CACHE SERVICE OPERATION CONTRACT

        /// <summary>
        /// Sends the schema, plus views and extensions, to every server MapRegion gives the region,
        /// in parallel through PLINQ ForAll, which returns only once all calls have ended. HasError
        /// turns true when any server answers with a non-OK code. A call that throws is recorded
        /// under its server, with the exception message as its Code.
        /// </summary>
        public ClientResult<ServerResult> Create(string region, string schema, Dictionary<string, string> views, Dictionary<string, string> extensions)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            // MapRegion runs once on the calling thread, and only the remote calls run in
            // parallel.
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    // views and extensions may be null, and the shorter overloads below pass null
                    // straight through in the argument array.
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Create", new object[] { region, schema, views, extensions });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);
                    
                    // Workers run on pool threads, so every change to result, both HasError and
                    // ServerResults, happens under lock(result).
                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        // A thrown call is recorded with its message as Code; HasError is set only
                        // in the non-OK branch above.
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Derives the schema from type through GetSchema. If that gives nothing usable, the
        /// returned result has HasError set, no ServerResults and no server contacted.
        /// </summary>
        public ClientResult<ServerResult> Create(string region, Type type, Dictionary<string, string> views, Dictionary<string, string> extensions)
        {
            string schema = GetSchema(type);
            
            if (!string.IsNullOrWhiteSpace(schema))
            {
                return this.Create(region, schema, views, extensions);
            }

            return new ClientResult<ServerResult> { HasError = true };
        }

        public ClientResult<ServerResult> Create(string region, Type type, Dictionary<string, string> views)
        {
            // This overload sends no extensions.
            return this.Create(region, type, views, null);
        }

        public ClientResult<ServerResult> Create(string region, Type type)
        {
            // This overload sends neither views nor extensions.
            return this.Create(region, type, null, null);
        }

        /// <summary>
        /// Removes the region on each of its servers. The cached mapping in _regionMaps is kept, so
        /// a region created again later lands on the same servers.
        /// </summary>
        public ClientResult<ServerResult> Drop(string region)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Drop", new object[] { region });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Asks each server holding the region for its schema. Answers are stored per server and
        /// not compared, so replicas that disagree all appear side by side in ServerResults.
        /// </summary>
        public ClientResult<SchemaServerResult> Schema(string region)
        {
            ClientResult<SchemaServerResult> result = new ClientResult<SchemaServerResult>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Schema", new object[] { region });
                    SchemaServerResult serverResult = ResultProcessor.DeserializeResult<SchemaServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new SchemaServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        public ClientResult<StatisticsServerResult> Statistics()
        {
            ClientResult<StatisticsServerResult> result = new ClientResult<StatisticsServerResult>();

            // Goes to every configured server rather than through MapRegion, because no region is
            // involved.
            this.Servers.AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Statistics", new object[0]);
                    StatisticsServerResult serverResult = ResultProcessor.DeserializeResult<StatisticsServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new StatisticsServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Collects memory figures from every configured server, each kept under its own server
        /// name with no totals computed.
        /// </summary>
        public ClientResult<MemoryServerResult> Memory()
        {
            ClientResult<MemoryServerResult> result = new ClientResult<MemoryServerResult>();

            // Uses the full Servers list, so the result covers servers that hold no region of
            // interest too.
            this.Servers.AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Memory", new object[0]);
                    MemoryServerResult serverResult = ResultProcessor.DeserializeResult<MemoryServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new MemoryServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Copies obj down to its CacheMember values, then sends the same JSON and expiry to every
        /// server of the region. If obj's type lacks CacheContract, the result comes back with
        /// HasError set and no server is called.
        /// </summary>
        public ClientResult<ServerResult> Add(string region, string key, object obj, TimeSpan expire)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();
            
            // The copy, not obj, is what is serialized, so only CacheMember values travel; later
            // changes to obj's fields do not affect what is sent.
            object addobj = this.CloneCacheObject(obj);

            if (addobj == null)
            {
                result.HasError = true;
                return result;
            }

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    // Serialization happens inside each worker, so the JSON is built once per
                    // server from the same unchanged copy.
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Add", new object[] { region, key, Newtonsoft.Json.JsonConvert.SerializeObject(addobj), expire });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);
                    
                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Works like Add, but calls the server's Set and passes addIfNotExist along, with the same
        /// per-server error collection.
        /// </summary>
        public ClientResult<ServerResult> Set(string region, string key, object obj, TimeSpan expire, bool addIfNotExist)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            // A type without CacheContract stops the call here, before any server is contacted.
            object setobj = this.CloneCacheObject(obj);

            if (setobj == null)
            {
                result.HasError = true;
                return result;
            }

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Set", new object[] { region, key, Newtonsoft.Json.JsonConvert.SerializeObject(setobj), expire, addIfNotExist });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Lock-aware form of Set: it calls SetWithLock with lockSession, so every replica of the
        /// region receives the same session name.
        /// </summary>
        public ClientResult<ServerResult> Set(string region, string key, object obj, TimeSpan expire, string lockSession, bool addIfNotExist)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            object setobj = this.CloneCacheObject(obj);

            if (setobj == null)
            {
                result.HasError = true;
                return result;
            }

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    // expire, lockSession and addIfNotExist go to each server in the same argument
                    // order as the non-lock Set, with lockSession inserted before addIfNotExist.
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "SetWithLock", new object[] { region, key, Newtonsoft.Json.JsonConvert.SerializeObject(setobj), expire, lockSession, addIfNotExist });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Reads one key from every server of the region and keeps the copy with the latest Time
        /// through ProcessGet. allerror starts true and is cleared by any server whose reply
        /// deserializes, including one answering KeyNotExist or another error code. HasError is
        /// therefore true only when every call threw, or when the region mapped to no server.
        /// </summary>
        public GetClientResult<T, GetServerResult> Get<T>(string region, string key)
        {
            GetClientResult<T, GetServerResult> result = new GetClientResult<T, GetServerResult>();

            bool allerror = true;
            // allerror is a captured local that is written under lock(result) and read after
            // ForAll has returned, so the final read sees every worker's write.
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Get", new object[] { region, key });
                    GetServerResult serverResult = ResultProcessor.DeserializeResult<GetServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetServerResult { Code = ex.Message });
                    }
                }
            });

            // This overwrites any HasError value that ProcessGet set during the merge.
            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Calls GetWithLock on every server of the region with the same lockSession and
        /// lockSeconds. Under Mode5 or Mode5Plus, one read therefore asks two or three replicas for
        /// the lock. The merge and the HasError rule are those of the plain Get.
        /// </summary>
        public GetClientResult<T, GetServerResult> Get<T>(string region, string key, string lockSession, int lockSeconds)
        {
            GetClientResult<T, GetServerResult> result = new GetClientResult<T, GetServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithLock", new object[] { region, key, lockSession, lockSeconds });
                    GetServerResult serverResult = ResultProcessor.DeserializeResult<GetServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetServerResult { Code = ex.Message });
                    }
                }
            });

            // As in Get, HasError here means that no server produced a readable reply.
            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Runs filterExpression on each server of the region and merges the returned entries per
        /// key, keeping the latest Time. The merge is a union of keys, so an entry held by one
        /// replica but missing on another still appears.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilter<T>(string region, string filterExpression)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            // Each worker merges its reply under lock(result), so ProcessGet never sees two
            // servers' entries at once.
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilter", new object[] { region, filterExpression });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Filter read that also asks each server of the region to lock the matched entries for
        /// lockSession and lockSeconds; the merged result follows the plain filter rules.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilter<T>(string region, string filterExpression, string lockSession, int lockSeconds)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndLock", new object[] { region, filterExpression, lockSession, lockSeconds });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Like GetWithFilter, but names a view that each server uses for the filter; the merge is
        /// unchanged.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterUsingView<T>(string region, string filterExpression, string view)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterUsingView", new object[] { region, filterExpression, view });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Combines the view and the lock arguments in one call per server, then merges per key as
        /// the other filter reads do.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterUsingView<T>(string region, string filterExpression, string view, string lockSession, int lockSeconds)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndLockUsingView", new object[] { region, filterExpression, view, lockSession, lockSeconds });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Each server applies top and sort to its own data. The merge is a union over keys, so
        /// with replicas that hold different entries the merged count can exceed top.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterAndTop<T>(string region, string filterExpression, int top, string sort)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    // top and sort are passed unchanged to every server, in that order after
                    // filterExpression.
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndTop", new object[] { region, filterExpression, top, sort });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Top-limited filter read with a lock request; each server receives the same lockSession
        /// and lockSeconds.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterAndTop<T>(string region, string filterExpression, int top, string sort, string lockSession, int lockSeconds)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndTopAndLock", new object[] { region, filterExpression, top, sort, lockSession, lockSeconds });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Top-limited filter read through a named view, merged by the filter overload of
        /// ProcessGet.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterAndTopUsingView<T>(string region, string filterExpression, string view, int top, string sort)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndTopUsingView", new object[] { region, filterExpression, view, top, sort });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Passes filter, view, top, sort and lock arguments together to each server; the merge and
        /// the HasError rule match the other filter reads.
        /// </summary>
        public GetWithFilterClientResult<T, GetWithFilterServerResult> GetWithFilterAndTopUsingView<T>(string region, string filterExpression, string view, int top, string sort, string lockSession, int lockSeconds)
        {
            GetWithFilterClientResult<T, GetWithFilterServerResult> result = new GetWithFilterClientResult<T, GetWithFilterServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithFilterAndTopAndLockUsingView", new object[] { region, filterExpression, view, top, sort, lockSession, lockSeconds });
                    GetWithFilterServerResult serverResult = ResultProcessor.DeserializeResult<GetWithFilterServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithFilterServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Passes extensionName and extensionValue to GetWithExtension on each server of the
        /// region, and merges the per-key answers through the extension overload of ProcessGet.
        /// </summary>
        public GetWithExtensionClientResult<T, GetWithExtensionServerResult> GetWithExtension<T>(string region, string extensionName, string extensionValue)
        {
            GetWithExtensionClientResult<T, GetWithExtensionServerResult> result = new GetWithExtensionClientResult<T, GetWithExtensionServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithExtension", new object[] { region, extensionName, extensionValue });
                    GetWithExtensionServerResult serverResult = ResultProcessor.DeserializeResult<GetWithExtensionServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithExtensionServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Extension read that also carries lockSession and lockSeconds to each server; HasError is
        /// true only if no server gave a readable reply.
        /// </summary>
        public GetWithExtensionClientResult<T, GetWithExtensionServerResult> GetWithExtensionAndLock<T>(string region, string extensionName, string extensionValue, string lockSession, int lockSeconds)
        {
            GetWithExtensionClientResult<T, GetWithExtensionServerResult> result = new GetWithExtensionClientResult<T, GetWithExtensionServerResult>();

            bool allerror = true;
            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "GetWithExtensionAndLock", new object[] { region, extensionName, extensionValue, lockSession, lockSeconds });
                    GetWithExtensionServerResult serverResult = ResultProcessor.DeserializeResult<GetWithExtensionServerResult>(sbuf);

                    lock (result)
                    {
                        this.ProcessGet<T>(server, result, serverResult);
                        allerror = false;
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new GetWithExtensionServerResult { Code = ex.Message });
                    }
                }
            });

            result.HasError = allerror;

            return result;
        }

        /// <summary>
        /// Keeps one count per server in Counts without adding them up. With replication, a sum
        /// would count a copied entry once per replica; Count2 gives a de-duplicated total instead.
        /// </summary>
        public CountClientResult<CountServerResult> Count(string region)
        {
            CountClientResult<CountServerResult> result = new CountClientResult<CountServerResult>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Count", new object[] { region });
                    CountServerResult serverResult = ResultProcessor.DeserializeResult<CountServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code == CacheCode.OK)
                        {
                            // An OK answer must carry a count, because Value is read without
                            // checking it first.
                            result.Counts.Add(server, serverResult.Count.Value);
                        }
                        else
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new CountServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Gives a total with replicas de-duplicated. Each server returns the JSON text of each
        /// entry, all texts go into one list, and Count is the number of distinct strings. For
        /// example, server A returns [x, y] and server B returns [y, z], giving a Count of 3. Two
        /// entries with identical JSON count once, while copies of one entry that serialize
        /// differently count twice.
        /// </summary>
        public Count2ClientResult<Count2ServerResult> Count2(string region)
        {
            Count2ClientResult<Count2ServerResult> result = new Count2ClientResult<Count2ServerResult>();
            // tempforcount is touched only under lock(result) inside the workers and is read after
            // ForAll returns.
            List<string> tempforcount = new List<string>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Count2", new object[] { region });
                    Count2ServerResult serverResult = ResultProcessor.DeserializeResult<Count2ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code == CacheCode.OK)
                        {
                            tempforcount.AddRange(serverResult.AllCacheJsons);
                        }
                        else
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new Count2ServerResult { Code = ex.Message });
                    }
                }
            });

            // Distinct uses ordinal string equality. Servers that answered with an error or threw
            // add nothing, so after a failure the count covers only the replies that arrived.
            result.Count = tempforcount.Distinct().LongCount();

            return result;
        }

        /// <summary>
        /// Same distinct-JSON count as Count2, with filterExpression sent to each server to limit
        /// which entries it returns.
        /// </summary>
        public Count2ClientResult<Count2ServerResult> Count2WithFilter(string region, string filterExpression)
        {
            Count2ClientResult<Count2ServerResult> result = new Count2ClientResult<Count2ServerResult>();
            List<string> tempforcount = new List<string>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Count2WithFilter", new object[] { region, filterExpression });
                    Count2ServerResult serverResult = ResultProcessor.DeserializeResult<Count2ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code == CacheCode.OK)
                        {
                            tempforcount.AddRange(serverResult.AllCacheJsons);
                        }
                        else
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new Count2ServerResult { Code = ex.Message });
                    }
                }
            });

            result.Count = tempforcount.Distinct().LongCount();

            return result;
        }

        /// <summary>
        /// Same distinct-JSON count as Count2, with extensionName and extensionValue sent to each
        /// server.
        /// </summary>
        public Count2ClientResult<Count2ServerResult> Count2WithExtension(string region, string extensionName, string extensionValue)
        {
            Count2ClientResult<Count2ServerResult> result = new Count2ClientResult<Count2ServerResult>();
            List<string> tempforcount = new List<string>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Count2WithExtension", new object[] { region, extensionName, extensionValue });
                    Count2ServerResult serverResult = ResultProcessor.DeserializeResult<Count2ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code == CacheCode.OK)
                        {
                            tempforcount.AddRange(serverResult.AllCacheJsons);
                        }
                        else
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new Count2ServerResult { Code = ex.Message });
                    }
                }
            });

            result.Count = tempforcount.Distinct().LongCount();

            return result;
        }

        /// <summary>
        /// Deletes the key on every server of the region; each server's answer is kept under its
        /// name, and any non-OK code sets HasError.
        /// </summary>
        public ClientResult<ServerResult> Remove(string region, string key)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "Remove", new object[] { region, key });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Lock-aware removal: it calls RemoveWithLock with lockSession on every replica of the
        /// region.
        /// </summary>
        public ClientResult<ServerResult> Remove(string region, string key, string lockSession)
        {
            ClientResult<ServerResult> result = new ClientResult<ServerResult>();

            this.MapRegion(region).AsParallel().ForAll((server) =>
            {
                try
                {
                    byte[] sbuf = (byte[])WcfHelper<ICacheServer>.ExecuteMethod(server, "RemoveWithLock", new object[] { region, key, lockSession });
                    ServerResult serverResult = ResultProcessor.DeserializeResult<ServerResult>(sbuf);

                    lock (result)
                    {
                        if (serverResult.Code != CacheCode.OK)
                        {
                            result.HasError = true;
                        }

                        result.ServerResults.Add(server, serverResult);
                    }
                }
                catch (Exception ex)
                {
                    lock (result)
                    {
                        result.ServerResults.Add(server, new ServerResult { Code = ex.Message });
                    }
                }
            });

            return result;
        }
 
        #endregion

        /// <summary>
        /// Clears only the region cache; no connection or server state is released. The client
        /// stays usable afterwards, because MapRegion rebuilds entries on demand.
        /// </summary>
        public void Dispose()
        {
            _regionMaps.Clear();
        }
    }
}
