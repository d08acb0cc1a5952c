/*
 * Frames results for the byte-array service operations. SerializeResult writes one flag byte
 * followed by the UTF-8 JSON of the result, gzip-compressed once the JSON reaches a length
 * threshold. DeserializeResult reads the flag and reverses the step.
 */
using Callevio.Cache.Server.Interface.Contract.ServerResult;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Callevio.Cache.Server.Interface
{
    public class ResultProcessor
    {
        public static byte[] SerializeResult(int transferCompressSize, object result)
        {
            var json = JsonConvert.SerializeObject(result);

            byte[] sendBytes = null;
            byte compressFlag = 0;
            // json.Length counts UTF-16 characters, not bytes. With a threshold of 1024, a
            // 1024-character JSON is compressed under flag 8, while a 1023-character one is sent
            // plain under flag 0.
            if (json.Length >= transferCompressSize)
            {
                sendBytes = GZip.Compress(Encoding.UTF8.GetBytes(json));
                compressFlag = 8;
            }
            else
            {
                sendBytes = Encoding.UTF8.GetBytes(json);
            }

            var resultBytes = new byte[sendBytes.Length + 1];
            resultBytes[0] = compressFlag;

            Array.Copy(sendBytes, 0, resultBytes, 1, sendBytes.Length);

            return resultBytes;
        }

        public static T DeserializeResult<T>(byte[] result)
        {
            // Null or empty input, an unknown flag byte, or JSON that is only whitespace all give
            // default(T), which is null for the reference result types, instead of throwing.
            if (result == null || result.Length == 0)
            {
                return default(T);
            }

            string json = null;
            if (result[0] == 8)
            {
                var byteResult = new byte[result.Length - 1];
                Array.Copy(result, 1, byteResult, 0, result.Length - 1);
                json = Encoding.UTF8.GetString(GZip.Decompress(byteResult));
            }
            else if (result[0] == 0)
            {
                json = Encoding.UTF8.GetString(result, 1, result.Length - 1);
            }
            else
            {
                return default(T);
            }

            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
