/*
 * Calls a named operation on the WCF contract T through reflection, over a NetTcp channel built
 * fresh for each call. No state is shared between calls: each one creates its own factory and
 * channel, then disposes both. On failure it closes the channel, or aborts it if closing fails,
 * and rethrows.
 */
using System;
using System.Reflection;
using System.ServiceModel;

namespace Callevio.Cache.Client
{
    class WcfHelper<T>
    {
        public static object ExecuteMethod (string url, string methodName, params object[] args)
        {
            var endpoint = new EndpointAddress(url);

            NetTcpBinding binding = new NetTcpBinding();
            
            // Closing may take 30 seconds; sending and receiving may each take ten minutes before
            // the call faults.
            binding.CloseTimeout                    = TimeSpan.FromSeconds          (30);
            binding.ReceiveTimeout                  = TimeSpan.FromMinutes          (10);
            binding.SendTimeout                     = TimeSpan.FromMinutes          (10);
            binding.MaxBufferPoolSize               = 524288;
            binding.MaxBufferSize                   = int.MaxValue;
            binding.MaxConnections                  = 32768;
            binding.MaxReceivedMessageSize          = int.MaxValue;
            binding.ReaderQuotas.MaxDepth           = 256;
            binding.ReaderQuotas.MaxArrayLength     = 4194304;
            binding.ReaderQuotas.MaxBytesPerRead    = 1048576;
            binding.ReaderQuotas.MaxNameTableCharCount = 1048576;
            binding.ReaderQuotas.MaxStringContentLength = 4194304;

            // Calls travel with neither transport nor message security.
            binding.Security.Mode = SecurityMode.None;

            binding.TransferMode = TransferMode.Streamed;

            using (ChannelFactory<T> factory = new ChannelFactory<T>(binding, endpoint))
            {
                T channel = factory.CreateChannel();
                using (channel as IDisposable)
                {
                    try
                    {
                        Type liveInterface = typeof(T);

                        // GetMethod matches by name only, so an overloaded name on T throws
                        // AmbiguousMatchException.
                        var method = liveInterface.GetMethod(methodName);

                        // Exceptions raised inside the invoked call reach the catch wrapped in
                        // TargetInvocationException.
                        return method.Invoke(channel, args);
                    }
                    catch (Exception exc)
                    {
                        // Close shuts the channel down in order first; a faulted channel makes
                        // Close throw, and Abort then tears it down.
                        try
                        {
                            (channel as ICommunicationObject).Close();
                        }
                        catch
                        {
                            (channel as ICommunicationObject).Abort();
                        }
                        throw exc;
                    }
                }
            }
        }
    }
}
