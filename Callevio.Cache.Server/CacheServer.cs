/*
 * Exposes a set of named cache regions as a single-instance WCF service whose operations all
 * return their outcome as serialized result bytes. Each request follows the same pattern: build a
 * result object, look up the region under a short lock on the region dictionary, then run the
 * operation while holding a lock on that region, and record a CacheCode or an exception message in
 * Code before serializing. Settings are read from appSettings once in the constructor, with any
 * missing or unparsable value leaving the field default. When a memory limit is set, a background
 * thread checks memory after each full garbage collection and sets a shared "full" flag. Add reads
 * that flag, and in "release" mode the same thread also asks every region to release part of its
 * data.
 */
using System;
using Callevio.Cache.Server.Interface;
using System.Collections.Generic;
using System.Linq;
using Callevio.Cache.Server.Interface.Contract.ServerResult;
using System.Threading;
using System.ServiceModel;
using System.Configuration;
using System.Runtime;
using System.IO;
using Callevio.Cache.Server.Interface.Contract;
using log4net;
using System.Reflection;

namespace Callevio.Cache.Server
{
    /// <summary>
    /// Single instance with multiple concurrency means every client call runs on this one object,
    /// possibly in parallel, so shared state is only touched under the locks below.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CacheServer : ICacheServer, IDisposable
    {
        /// <summary>
        /// One logger shared by all instances; every caught exception in an operation is written to
        /// it at Fatal level before its message goes back to the caller.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Region name to region; the dictionary object is itself the lock for adding, removing,
        /// looking up and enumerating regions.
        /// </summary>
        Dictionary<string, CacheRegion> _regions = new Dictionary<string, CacheRegion>();
        /// <summary>
        /// Handed to every region created by Create; overridden by the CacheLockSeconds setting
        /// when it parses as an int.
        /// </summary>
        int _lockSeconds = 30;
        /// <summary>
        /// Zero means no limit: the watcher thread is not started and Fulled always reports false.
        /// </summary>
        long _memoryLimit;
        /// <summary>
        /// Guards _memoryFull between the watcher thread, which writes it, and request threads,
        /// which read it through Fulled.
        /// </summary>
        object _memoryLock = new object();
        /// <summary>
        /// Set by WatchGC after each full collection to whether total managed memory is at or above
        /// _memoryLimit.
        /// </summary>
        bool _memoryFull;
        /// <summary>
        /// Compared with "release" in WatchGC; any other value, including this default, only makes
        /// Add refuse new entries while memory is full.
        /// </summary>
        string _memoryLackAction = "block";
        /// <summary>
        /// Share of each region's data passed to CacheRegion.Release when memory is full in release
        /// mode; clamped to 0.1 through 0.5 in the constructor.
        /// </summary>
        double _memoryLackRelesePercentage = 0.1;
        /// <summary>
        /// 131072 is 128 × 1024; replaced by the TransferCompressSize setting when present and
        /// passed to every SerializeResult call.
        /// </summary>
        int _transferCompressSize = 131072; //内存压缩限界128KB
        /// <summary>
        /// Background thread running WatchGC; stays null when no memory limit is set, which is why
        /// Dispose checks it before aborting.
        /// </summary>
        Thread _memwatcher;
        /// <summary>
        /// Read by Add before inserting; returns false without locking when no limit is configured,
        /// since _memoryFull is then never set.
        /// </summary>
        internal bool Fulled
        {
            get
            {
                if (_memoryLimit != 0)
                {
                    lock (_memoryLock)
                    {
                        return _memoryFull;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Each setting is parsed in its own try so that one missing or malformed value (int.Parse
        /// on null throws) keeps only that field's default.
        /// </summary>
        public CacheServer()
        {
            try { _lockSeconds = int.Parse(ConfigurationManager.AppSettings["CacheLockSeconds"]); }
            catch { }

            try { _transferCompressSize = int.Parse(ConfigurationManager.AppSettings["TransferCompressSize"]); }
            catch { }

            // A negative limit is treated as zero below; a zero or unparsable value disables all
            // memory watching.
            try { _memoryLimit = long.Parse(ConfigurationManager.AppSettings["CacheMemoryLimit"]); }
            catch { }
            try
            {
                // Makes sure an Extensions folder exists next to the application base directory;
                // any IO failure is swallowed so construction still succeeds.
                string exFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Extensions");
                if (!Directory.Exists(exFolder))
                {
                    Directory.CreateDirectory(exFolder);
                }
                else
                {
                    string[] assemblyFiles = Directory.GetFiles(exFolder, "*.dll", SearchOption.AllDirectories);
                }
            }
            catch { }
            // Normalising negatives to zero lets the rest of the class test only `_memoryLimit !=
            // 0`.
            if (_memoryLimit < 0) _memoryLimit = 0;
            // The lack action and release percentage are only read when a limit is active, because
            // nothing else uses them.
            if (_memoryLimit != 0)
            {
                // Lower-cased so "Release" and "RELEASE" both match the "release" check in
                // WatchGC.
                try { _memoryLackAction = ConfigurationManager.AppSettings["CacheMemoryLackAction"].ToLower(); }
                catch { }

                try { _memoryLackRelesePercentage = double.Parse(ConfigurationManager.AppSettings["CacheMemoryLackRelesePercentage"]); }
                catch { }

                // Example: a setting of 0.05 becomes 0.1, 0.8 becomes 0.5, and 0.3 is kept as is.
                if (_memoryLackRelesePercentage < 0.1) _memoryLackRelesePercentage = 0.1;
                else if (_memoryLackRelesePercentage > 0.5) _memoryLackRelesePercentage = 0.5;

                // Registration is what lets WaitForFullGCComplete in WatchGC return Succeeded;
                // without it the watcher would never refresh _memoryFull.
                GC.RegisterForFullGCNotification(10, 10);
                // Informs the runtime of the configured limit as extra unmanaged memory pressure,
                // which affects how it schedules collections.
                GC.AddMemoryPressure(_memoryLimit);

                // Background so that it does not keep the process alive after the service host
                // stops.
                _memwatcher = new Thread(WatchGC);
                _memwatcher.IsBackground = true;
                _memwatcher.Start();
            }
        }

        /// <summary>
        /// Endless loop that waits for each full collection, then recomputes _memoryFull and, in
        /// release mode, trims every region while holding the region dictionary lock.
        /// </summary>
        void WatchGC()
        {
            while (true)
            {
                try
                {
                    // Blocks until the runtime reports that a full collection has finished; other
                    // statuses skip the update for this round.
                    GCNotificationStatus status = GC.WaitForFullGCComplete();
                    if (status == GCNotificationStatus.Succeeded)
                    {
                        lock (_memoryLock)
                        {
                            // GetTotalMemory(true) forces a collection before measuring, so the
                            // flag reflects live data. Example: with a limit of 1000000000 bytes
                            // and 1200000000 in use, the flag becomes true.
                            _memoryFull = GC.GetTotalMemory(true) >= _memoryLimit;
                        }
                        // _memoryLackAction is lower-cased in the constructor, so this comparison
                        // is effectively case-insensitive.
                        if (_memoryFull && _memoryLackAction == "release")
                        {
                            // Holding the dictionary lock stops Create and Drop from changing the
                            // collection while it is enumerated.
                            lock (_regions)
                            {
                                foreach (KeyValuePair<string, CacheRegion> region in _regions)
                                {
                                    region.Value.Release(_memoryLackRelesePercentage);
                                }
                            }
                        }
                    }
                }
                catch { }
                finally { Thread.Sleep(5000); }
            }
        }

        /// <summary>
        /// Returns null for an unknown name; callers treat null as RegionNotExist or skip the
        /// operation. The dictionary lock is released before the caller locks the region, so the
        /// two locks are never held at the same time here.
        /// </summary>
        CacheRegion GetRegion(string region)
        {
            lock (_regions)
            {
                if (_regions.ContainsKey(region))
                {
                    return _regions[region];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a new region built from the schema, views and extensions. An existing name yields
        /// RegionHadExist and leaves that region unchanged; a constructor failure is logged and its
        /// message returned as the code.
        /// </summary>
        public byte[] Create(string region,string schema, Dictionary<string, string> views, Dictionary<string, string> extensions)
        {
            ServerResult result = new ServerResult();
            lock (_regions)
            {
                if (_regions.ContainsKey(region))
                {
                    result.Code = CacheCode.RegionHadExist;
                }
                else
                {
                    try
                    {
                        // Because the region is built inside the dictionary lock, a slow or
                        // failing constructor delays every other region lookup until it finishes.
                        _regions.Add(region, new CacheRegion(_lockSeconds, schema, views, extensions));
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            // Serialization happens outside the lock, so the lock covers only the dictionary
            // change.
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Removes the region and then disposes it. An unknown name is not reported as an error:
        /// the result keeps its default code.
        /// </summary>
        public byte[] Drop(string region)
        {
            ServerResult result = new ServerResult();
            lock (_regions)
            {
                if (_regions.ContainsKey(region))
                {
                    try
                    {
                        // The entry is taken out before Dispose runs, so no new GetRegion call can
                        // return a region that is being disposed.
                        CacheRegion r = _regions[region];
                        _regions.Remove(region);
                        r.Dispose();
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Returns the schema text the region was created with, or RegionNotExist.
        /// </summary>
        public byte[] Schema(string region)
        {
            SchemaServerResult result = new SchemaServerResult();
            lock (_regions)
            {
                if (_regions.ContainsKey(region))
                {
                    // On success the schema text is carried in Schema and Code stays OK.
                    result.Schema = _regions[region].CacheSchema;
                }
                else
                {
                    result.Code = CacheCode.RegionNotExist;
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Collects every region's statistics keyed by region name. If any region throws, the
        /// exception message becomes the code and the statistics gathered before it stay in the
        /// result.
        /// </summary>
        public byte[] Statistics()
        {
            StatisticsServerResult result = new StatisticsServerResult();
            lock (_regions)
            {
                try
                {
                    foreach (KeyValuePair<string, CacheRegion> region in _regions)
                    {
                        result.Statistics.Add(region.Key, region.Value.Statistics());
                    }
                }
                catch (Exception e)
                {
                    _log.Fatal(e.ToString());
                    result.Code = e.Message;
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Reports current managed memory use and the configured limit, which is 0 when unlimited.
        /// GC.Collect followed by GetTotalMemory(true) makes two full collections, so each call is
        /// costly and also triggers the watcher.
        /// </summary>
        public byte[] Memory()
        {
            MemoryServerResult result = new MemoryServerResult();
            try
            {
                GC.Collect();
                result.Used = GC.GetTotalMemory(true);
                result.Limit = _memoryLimit;
            }
            catch (Exception e)
            {
                _log.Fatal(e.ToString());
                result.Code = e.Message;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Inserts only when the key is absent. The checks run in order: memory full, then region
        /// missing, then a duplicate key, which gives MemoryLimitReached, RegionNotExist or
        /// KeyHadExist respectively.
        /// </summary>
        public byte[] Add(string region, string key, string obj, TimeSpan expire)
        {
            ServerResult result = new ServerResult();
            // Fulled only becomes true after the watcher has run at least once after a full
            // collection, so memory can exceed the limit until then.
            if (!Fulled)
            {
                CacheRegion r = GetRegion(region);
                if (r != null)
                {
                    // Locking the region object serialises all operations on this region from
                    // every client, while other regions can still be used in parallel.
                    lock (r)
                    {
                        try
                        {
                            bool added = r.Add(key, obj, expire);
                            // A false return from CacheRegion.Add is what signals an existing key.
                            if (!added)
                            {
                                result.Code = CacheCode.KeyHadExist;
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Fatal(e.ToString());
                            result.Code = e.Message;
                        }
                    }
                }
                else
                {
                    result.Code = CacheCode.RegionNotExist;
                }
            }
            else
            {
                result.Code = CacheCode.MemoryLimitReached;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Writes the value through CacheRegion.Set, passing addIfNotExist on to it. It does not
        /// consult Fulled, and an unknown region returns the default code rather than
        /// RegionNotExist.
        /// </summary>
        public byte[] Set(string region, string key, string obj, TimeSpan expire, bool addIfNotExist)
        {
            ServerResult result = new ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        r.Set(key, obj, expire, addIfNotExist);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Same flow as Set but goes through CacheRegion.SetWithLock with the caller's lock
        /// session; whether a mismatched session is refused is decided inside the region, and an
        /// exception there comes back as its message.
        /// </summary>
        public byte[] SetWithLock(string region, string key, string obj, TimeSpan expire, string lockSession, bool addIfNotExist)
        {
            ServerResult result = new ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        r.SetWithLock(key, obj, expire, lockSession, addIfNotExist);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Returns the region's own GetServerResult for the key. The local result is replaced by
        /// that object, so its Code is whatever the region set.
        /// </summary>
        public byte[] Get(string region, string key)
        {
            GetServerResult result = new GetServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        // If r.Get throws, the assignment never happens and the Code set in the
                        // catch lands on the empty result created above.
                        result = r.Get(key);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Reads the key and records a lock for lockSession lasting lockSeconds, both inside
        /// CacheRegion.GetWithLock; the region's result object is returned as is.
        /// </summary>
        public byte[] GetWithLock(string region, string key, string lockSession, int lockSeconds)
        {
            GetServerResult result = new GetServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result = r.GetWithLock(key, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Returns the JSON strings of entries matching the filter expression. Parsing and
        /// evaluating the expression happen in the region, and a bad expression comes back as the
        /// exception message.
        /// </summary>
        public byte[] GetWithFilter(string region, string filterExpression)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilter(filterExpression);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Filtered read that also locks the matching entries for lockSession inside the region;
        /// the region lock held here keeps the read and the lock in one step as seen from other
        /// callers.
        /// </summary>
        public byte[] GetWithFilterAndLock(string region, string filterExpression, string lockSession, int lockSeconds)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndLock(filterExpression, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Filtered read limited to top results ordered by sort; both values are passed to the
        /// region unchanged.
        /// </summary>
        public byte[] GetWithFilterAndTop(string region, string filterExpression, int top, string sort)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndTop(filterExpression, top, sort);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Combines the filter, top/sort and session lock in one region call under a single region
        /// lock.
        /// </summary>
        public byte[] GetWithFilterAndTopAndLock(string region, string filterExpression, int top, string sort, string lockSession, int lockSeconds)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndTopAndLock(filterExpression, top, sort, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Filtered read evaluated through one of the views supplied to Create; an unknown view
        /// name surfaces as whatever the region throws.
        /// </summary>
        public byte[] GetWithFilterUsingView(string region, string filterExpression, string view)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterUsingView(filterExpression, view);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// View-based filtered read that also locks the matching entries for lockSession.
        /// </summary>
        public byte[] GetWithFilterAndLockUsingView(string region, string filterExpression, string view, string lockSession, int lockSeconds)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndLockUsingView(filterExpression, view, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// View-based filtered read limited to top results ordered by sort.
        /// </summary>
        public byte[] GetWithFilterAndTopUsingView(string region, string filterExpression, string view, int top, string sort)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndTopUsingView(filterExpression, view, top, sort);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// View-based read combining filter, top/sort and session lock in one region call.
        /// </summary>
        public byte[] GetWithFilterAndTopAndLockUsingView(string region, string filterExpression, string view, int top, string sort, string lockSession, int lockSeconds)
        {
            GetWithFilterServerResult result = new GetWithFilterServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithFilterAndTopAndLockUsingView(filterExpression, view, top, sort, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Returns entries whose named extension has the given value, using the extensions passed
        /// to Create.
        /// </summary>
        public byte[] GetWithExtension(string region, string extensionName, string extensionValue)
        {
            GetWithExtensionServerResult result = new GetWithExtensionServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithExtension(extensionName, extensionValue);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Extension lookup that also locks the matching entries for lockSession for lockSeconds.
        /// </summary>
        public byte[] GetWithExtensionAndLock(string region, string extensionName, string extensionValue, string lockSession, int lockSeconds)
        {
            GetWithExtensionServerResult result = new GetWithExtensionServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Jsons = r.GetWithExtensionAndLock(extensionName, extensionValue, lockSession, lockSeconds);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Returns the region's entry count as a number, unlike the Count2 variants which return
        /// the entries themselves.
        /// </summary>
        public byte[] Count(string region)
        {
            CountServerResult result = new CountServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.Count = r.Count();
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Fills AllCacheJsons from the region's Count2, so the caller receives the entries rather
        /// than a number.
        /// </summary>
        public byte[] Count2(string region)
        {
            Count2ServerResult result = new Count2ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.AllCacheJsons = r.Count2();
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Count2 restricted to entries that match the filter expression.
        /// </summary>
        public byte[] Count2WithFilter(string region, string filterExpression)
        {
            Count2ServerResult result = new Count2ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.AllCacheJsons = r.Count2WithFilter(filterExpression);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Count2 restricted to entries whose named extension has the given value.
        /// </summary>
        public byte[] Count2WithExtension(string region, string extensionName, string extensionValue)
        {
            Count2ServerResult result = new Count2ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        result.AllCacheJsons = r.Count2WithExtension(extensionName, extensionValue);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            else
            {
                result.Code = CacheCode.RegionNotExist;
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Deletes the key from the region. As with Set, an unknown region leaves the default code,
        /// and the region decides what a missing key does.
        /// </summary>
        public byte[] Remove(string region, string key)
        {
            ServerResult result = new ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        r.Remove(key);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Deletion that passes lockSession to the region, which decides whether an entry locked by
        /// another session may be removed.
        /// </summary>
        public byte[] RemoveWithLock(string region, string key, string lockSession)
        {
            ServerResult result = new ServerResult();
            CacheRegion r = GetRegion(region);
            if (r != null)
            {
                lock (r)
                {
                    try
                    {
                        r.RemoveWithLock(key, lockSession);
                    }
                    catch (Exception e)
                    {
                        _log.Fatal(e.ToString());
                        result.Code = e.Message;
                    }
                }
            }
            return ResultProcessor.SerializeResult(_transferCompressSize, result);
        }

        /// <summary>
        /// Disposes every region while holding the dictionary lock, then stops the watcher thread
        /// if one was started; the regions stay in the dictionary after disposal.
        /// </summary>
        public void Dispose()
        {
            lock (_regions)
            {
                foreach (KeyValuePair<string, CacheRegion> region in _regions)
                {
                    region.Value.Dispose();
                }
            }
            // The watcher only exists when a memory limit was configured, so it is null otherwise.
            if (_memwatcher != null)
            {
                _memwatcher.Abort();
            }
        }
    }
}
