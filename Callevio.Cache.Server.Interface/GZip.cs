/*
 * Gzip helpers that ResultProcessor uses to shrink and restore payload bytes entirely in memory.
 * Compress writes the input through a GZipStream into a MemoryStream and returns that stream's
 * bytes. Decompress reads a gzip stream over the input in fixed-size chunks and collects the
 * output in a second MemoryStream.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Callevio.Cache.Server.Interface
{
    public class GZip
    {
        public static byte[] Compress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            GZipStream zip = null;
            try
            {
                zip = new GZipStream(ms, CompressionMode.Compress);
                zip.Write(data, 0, data.Length);
                zip.Flush();
                // Closing the GZipStream before ToArray writes the last compressed block and the
                // gzip trailer; reading ms any earlier would return an incomplete stream.
                zip.Close();
                return ms.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
                zip.Dispose();
                if (ms != null)
                {
                    ms.Close();
                }
                ms.Dispose();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            var buf = new MemoryStream(data);
            buf.Position = 0;
            var ret = new MemoryStream();
            GZipStream zip = null;
            try
            {
                zip = new GZipStream(buf, CompressionMode.Decompress);
                int nread;
                byte[] temp = new byte[1024];// 仅作临时提取
                // Read returns 0 only once the decompressed data is used up, and a chunk may be
                // shorter than the buffer, so exactly nread bytes are copied each time.
                while ((nread = zip.Read(temp, 0, 1024)) > 0)
                {
                    ret.Write(temp, 0, nread);
                }
                return ret.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
                zip.Dispose();
                if (buf != null)
                {
                    buf.Close();
                }
                buf.Dispose();
                if (ret != null)
                {
                    ret.Close();
                }
                ret.Dispose();
            }
        }
    }
}
