using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace vApus.Monitor.Sources.Util {
    /// <summary>
    /// Byte converison, serialization and compressed serialization.
    /// </summary>
    public static class SerializationHelper {
        #region GetBytes and GetT

        /// <summary>
        /// Use these encodings to switch between byte and text representation.
        /// </summary>
        public enum TextEncoding { ASCII, BigEndianUnicode, Default, Unicode, UTF32, UTF7, UTF8 };

        /// <summary>
        /// Encode a text to bytes with a given text encoding.
        /// </summary>
        public static byte[] Encode(string text, TextEncoding encoding) {
            switch (encoding) {
                case TextEncoding.ASCII:
                    return Encoding.ASCII.GetBytes(text);
                case TextEncoding.BigEndianUnicode:
                    return Encoding.BigEndianUnicode.GetBytes(text);
                case TextEncoding.Default:
                    return Encoding.Default.GetBytes(text);
                case TextEncoding.Unicode:
                    return Encoding.Unicode.GetBytes(text);
                case TextEncoding.UTF32:
                    return Encoding.UTF32.GetBytes(text);
                case TextEncoding.UTF7:
                    return Encoding.UTF7.GetBytes(text);
                case TextEncoding.UTF8:
                    return Encoding.UTF8.GetBytes(text);
                default:
                    // Values outside the named members, such as a cast integer, produce null
                    // instead of bytes.
                    return null;
            }
        }

        /// <summary>
        /// Decode bytes back to a text.
        /// </summary>
        public static string Decode(byte[] arr, TextEncoding encoding) {
            string text = null;
            switch (encoding) {
                case TextEncoding.ASCII:
                    text = Encoding.ASCII.GetString(arr);
                    break;
                case TextEncoding.BigEndianUnicode:
                    text = Encoding.BigEndianUnicode.GetString(arr);
                    break;
                case TextEncoding.Default:
                    text = Encoding.Default.GetString(arr);
                    break;
                case TextEncoding.Unicode:
                    text = Encoding.Unicode.GetString(arr);
                    break;
                case TextEncoding.UTF32:
                    text = Encoding.UTF32.GetString(arr);
                    break;
                case TextEncoding.UTF7:
                    text = Encoding.UTF7.GetString(arr);
                    break;
                case TextEncoding.UTF8:
                    text = Encoding.UTF8.GetString(arr);
                    break;
                default:
                    break;
            }
            // NUL characters at both ends are removed, such as padding from fixed-length buffers.
            // For example, "ab\0\0" becomes "ab", while NULs inside the text are kept.
            return text.Trim('\0');
        }
        #endregion

        #region Serialization/Deserialization
        /// <summary>
        /// Simple serialization, no change in data length.
        /// </summary>
        public static byte[] Serialize(object obj) {
            byte[] arr = null;
            using (var stream = new MemoryStream(1) /*very small start size*/) {
                var bf = new BinaryFormatter();
                // Every object in the graph must be marked serializable, or BinaryFormatter throws
                // SerializationException.
                bf.Serialize(stream, obj);
                arr = stream.ToArray();
                bf = null;
            }
            return arr;
        }

        /// <summary>
        /// Serialize object and trim the results with a deflate compression level of optimal.
        /// </summary>
        public static byte[] SerializeDeflate(object obj) {
            byte[] arr = null;
            using (var stream = new MemoryStream(1) /*very small start size*/) {
                var bf = new BinaryFormatter();
                // The DeflateStream must be disposed before ToArray runs, because its last
                // compressed block is written only on dispose. Reading the MemoryStream inside
                // this block would return truncated data.
                using (DeflateStream defStream = new DeflateStream(stream, CompressionLevel.Optimal)) {
                    bf.Serialize(defStream, obj);
                }
                // Disposing the DeflateStream also closed the MemoryStream, but ToArray still
                // works on a closed MemoryStream.
                arr = stream.ToArray();
                bf = null;
            }
            return arr;
        }

        /// <summary>
        /// Serialize object and trim the results with a GZip compression level of optimal.
        /// </summary>
        public static byte[] SerializeGZip(object obj) {
            byte[] arr = null;
            using (var stream = new MemoryStream(1) /*very small start size*/) {
                var bf = new BinaryFormatter();
                // The GZipStream must be disposed before ToArray so that the final block and the
                // GZip trailer reach the MemoryStream.
                using (GZipStream gzipStream = new GZipStream(stream, CompressionLevel.Optimal)) {
                    bf.Serialize(gzipStream, obj);
                }
                // The MemoryStream is already closed here by the GZipStream, and ToArray still
                // returns its contents.
                arr = stream.ToArray();
                bf = null;
            }
            return arr;
        }
        /// <summary>
        /// Deserialize bytes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static T Deserialize<T>(byte[] arr) {
            object instance = null;
            using (var stream = new MemoryStream(arr)) {
                var bf = new BinaryFormatter();
                instance = bf.Deserialize(stream);
                bf = null;
            }
            // If the stored object is not a T, this cast throws InvalidCastException.
            return (T)instance;
        }

        /// <summary>
        /// Deserialize and decompress bytes.
        /// </summary>
        public static T DeserializeDeflate<T>(byte[] arr) {
            object obj = null;
            using (var stream = new MemoryStream(arr)) {
                var bf = new BinaryFormatter();
                // Only raw deflate data from SerializeDeflate decodes here. GZip output from
                // SerializeGZip must go through DeserializeGzip.
                using (DeflateStream defStream = new DeflateStream(stream, CompressionMode.Decompress)) {
                    obj = bf.Deserialize(defStream);
                }
                bf = null;
            }
            return (T)obj;
        }

        /// <summary>
        /// Deserialize and decompress bytes.
        /// </summary>
        public static object DeserializeGzip(byte[] arr) {
            object obj = null;
            using (var stream = new MemoryStream(arr)) {
                var bf = new BinaryFormatter();
                using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress)) {
                    obj = bf.Deserialize(gzipStream);
                }
                bf = null;
            }
            return obj;
        }
        #endregion
        #region MarshalStructAndBytes

        /// <summary>
        /// Convert a struct to bytes (Structs should have sequential layout and a specific size. Method not tested with strings)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] MarshalStructToBytes<T>(T str) where T : struct {
            // Marshal.SizeOf gives the unmanaged size, which can differ from the managed size of
            // the struct.
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try {
                // false is used because the block is freshly allocated and holds no earlier
                // structure whose fields would need freeing.
                Marshal.StructureToPtr(str, ptr, false);
                Marshal.Copy(ptr, arr, 0, size);
            } finally {
                // Freeing in finally releases the unmanaged block even if the copy throws.
                Marshal.FreeHGlobal(ptr);
            }
            return arr;
        }

        /// <summary>
        /// Convert bytes back to a struct (Structs should have sequential layout and a specific size. Method not tested with strings)
        /// </summary>
        public static T MarshalBytesToStruct<T>(byte[] arr) where T : struct {
            T str = new T();
            int size = Marshal.SizeOf(str);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try {
                // arr must hold at least size bytes, or Marshal.Copy throws. Bytes beyond size are
                // ignored.
                Marshal.Copy(arr, 0, ptr, size);

                // Since T is a struct, str.GetType() is always typeof(T).
                str = (T)Marshal.PtrToStructure(ptr, str.GetType());
            } finally {
                Marshal.FreeHGlobal(ptr);
            }
            return str;
        }
        #endregion
    }
}
