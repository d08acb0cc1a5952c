/*
 * WCF service contract for a cache server organised by region. A region is created with a schema
 * plus named views and extensions. Entries are then added, set, read, counted and removed by
 * region and key, or selected by a filter expression, a view, a top count with a sort, or an
 * extension value. Every operation returns a byte array rather than a typed result, the same form
 * that ResultProcessor.SerializeResult produces from a result object.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Callevio.Cache.Server.Interface
{
    [ServiceContract]
    public interface ICacheServer
    {
        #region common

        /// <summary>
        /// Views and extensions arrive as string-to-string dictionaries. The view argument of the
        /// UsingView operations and the extensionName of the extension operations are plain
        /// strings.
        /// </summary>
        [OperationContract]
        byte[] Create(string region, string schema, Dictionary<string, string> views, Dictionary<string, string> extensions);

        [OperationContract]
        byte[] Drop(string region);

        [OperationContract]
        byte[] Schema(string region);

        [OperationContract]
        byte[] Statistics();

        [OperationContract]
        byte[] Memory();

        #endregion common

        #region

        [OperationContract]
        byte[] Add(string region, string key, string obj, TimeSpan expire);

        /// <summary>
        /// Set and SetWithLock take an addIfNotExist flag that Add does not have. Add and both Set
        /// forms take a TimeSpan expire.
        /// </summary>
        [OperationContract]
        byte[] Set(string region, string key, string obj, TimeSpan expire, bool addIfNotExist);

        /// <summary>
        /// The Lock operations share a lockSession string. The Get variants also take a lockSeconds
        /// count, while SetWithLock and RemoveWithLock take only the session.
        /// </summary>
        [OperationContract]
        byte[] SetWithLock(string region, string key, string obj, TimeSpan expire, string lockSession, bool addIfNotExist);

        [OperationContract]
        byte[] Get(string region, string key);

        [OperationContract]
        byte[] GetWithLock(string region, string key, string lockSession, int lockSeconds);

        [OperationContract]
        byte[] GetWithFilter(string region, string filterExpression);

        [OperationContract]
        byte[] GetWithFilterAndLock(string region, string filterExpression, string lockSession, int lockSeconds);

        [OperationContract]
        byte[] GetWithFilterUsingView(string region, string filterExpression, string view);

        [OperationContract]
        byte[] GetWithFilterAndLockUsingView(string region, string filterExpression, string view, string lockSession, int lockSeconds);

        /// <summary>
        /// The Top variants add an int top and a sort string to the filter expression, and the
        /// UsingView variants add a view string in front of them.
        /// </summary>
        [OperationContract]
        byte[] GetWithFilterAndTop(string region, string filterExpression, int top, string sort);

        [OperationContract]
        byte[] GetWithFilterAndTopAndLock(string region, string filterExpression, int top, string sort, string lockSession, int lockSeconds);

        [OperationContract]
        byte[] GetWithFilterAndTopUsingView(string region, string filterExpression, string view, int top, string sort);

        [OperationContract]
        byte[] GetWithFilterAndTopAndLockUsingView(string region, string filterExpression, string view, int top, string sort, string lockSession, int lockSeconds);

        [OperationContract]
        byte[] GetWithExtension(string region, string extensionName, string extensionValue);

        [OperationContract]
        byte[] GetWithExtensionAndLock(string region, string extensionName, string extensionValue, string lockSession, int lockSeconds);

        #endregion

        #region

        [OperationContract]
        byte[] Count(string region);

        [OperationContract]
        byte[] Count2(string region);

        [OperationContract]
        byte[] Count2WithFilter(string region, string filterExpression);

        [OperationContract]
        byte[] Count2WithExtension(string region, string extensionName, string extensionValue);

        #endregion

        #region

        [OperationContract]
        byte[] Remove(string region, string key);

        [OperationContract]
        byte[] RemoveWithLock(string region, string key, string lockSession);

        #endregion
    }
}
