/*
 * xUnit tests for SerializationHelper. They check Encode and Decode against System.Text.Encoding,
 * and check that Decode drops zero padding. Plain serialization is compared byte for byte with
 * BinaryFormatter, and the Deflate body is compared with GZip output minus its framing. Struct
 * marshalling is checked with a blittable and a string-holding layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;
using static vApus.Monitor.Sources.Util.SerializationHelper;

public class SerializationHelperTests {
    /// <summary>
    /// BinaryFormatter refuses types that lack this attribute.
    /// </summary>
    [Serializable]
    public class Graph {
        public string Name;
        public List<string> Words = new List<string>();
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Sample {
        public int Id;
        public double Value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Named {
        public string Name;
        public int Id;
    }

    /// <summary>
    /// Maps each TextEncoding member to the framework encoding that Encode is expected to match.
    /// </summary>
    static readonly Dictionary<TextEncoding, Encoding> Expected = new Dictionary<TextEncoding, Encoding> {
        { TextEncoding.ASCII, Encoding.ASCII }, { TextEncoding.BigEndianUnicode, Encoding.BigEndianUnicode },
        { TextEncoding.Default, Encoding.Default }, { TextEncoding.Unicode, Encoding.Unicode },
        { TextEncoding.UTF32, Encoding.UTF32 }, { TextEncoding.UTF7, Encoding.UTF7 }, { TextEncoding.UTF8, Encoding.UTF8 }
    };

    static Graph MakeGraph() {
        var graph = new Graph { Name = "graph" };
        // The words cycle word0, word1 and word2 over 200 entries, so the payload repeats enough
        // for compression to shrink it.
        for (int i = 0; i < 200; i++) graph.Words.Add("word" + i % 3);
        return graph;
    }

    static void AssertSame(Graph expected, object actual) {
        var graph = Assert.IsType<Graph>(actual);
        Assert.Equal(expected.Name, graph.Name);
        Assert.Equal(expected.Words, graph.Words);
    }

    [Theory]
    [InlineData(TextEncoding.ASCII), InlineData(TextEncoding.BigEndianUnicode), InlineData(TextEncoding.Default)]
    [InlineData(TextEncoding.Unicode), InlineData(TextEncoding.UTF32), InlineData(TextEncoding.UTF7), InlineData(TextEncoding.UTF8)]
    public void EncodeUsesTheChosenEncodingAndDecodesBack(TextEncoding encoding) {
        const string text = "Grüße + 1";
        Encoding expected = Expected[encoding];
        byte[] bytes = Encode(text, encoding);
        Assert.Equal(expected.GetBytes(text), bytes);
        // The expected text is derived from the bytes, not taken from the original string, because
        // lossy encodings such as ASCII turn ü and ß into '?'.
        Assert.Equal(expected.GetString(bytes), Decode(bytes, encoding));
    }

    [Fact]
    public void DecodeTrimsZeroPadding() {
        // "abc" fills 3 of the 16 bytes; the 13 trailing zero bytes must not appear in the decoded
        // string.
        byte[] buffer = new byte[16];
        Encode("abc", TextEncoding.UTF8).CopyTo(buffer, 0);
        Assert.Equal("abc", Decode(buffer, TextEncoding.UTF8));
    }

    [Fact]
    public void SerializeRoundTrips() {
        Graph graph = MakeGraph();
        byte[] arr = Serialize(graph);
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, graph);
        Assert.Equal(stream.ToArray(), arr);
        AssertSame(graph, Deserialize<Graph>(arr));
    }

    [Fact]
    public void SerializeDeflateCompressesAndRoundTrips() {
        Graph graph = MakeGraph();
        byte[] arr = SerializeDeflate(graph);
        Assert.True(arr.Length < Serialize(graph).Length);
        // Slicing off the 10-byte GZip header and the 8-byte CRC and length trailer leaves the raw
        // Deflate stream, which is expected to equal SerializeDeflate's output.
        Assert.Equal(SerializeGZip(graph)[10..^8], arr);
        AssertSame(graph, DeserializeDeflate<Graph>(arr));
    }

    [Fact]
    public void SerializeGZipCompressesAndRoundTrips() {
        Graph graph = MakeGraph();
        byte[] arr = SerializeGZip(graph);
        Assert.True(arr.Length < Serialize(graph).Length);
        Assert.Equal(new byte[] { 0x1f, 0x8b }, arr[..2]);
        // The last 4 bytes of a GZip stream hold the uncompressed length, read here as a
        // little-endian int.
        Assert.Equal(Serialize(graph).Length, BitConverter.ToInt32(arr, arr.Length - 4));
        AssertSame(graph, DeserializeGzip(arr));
    }

    [Fact]
    public void MarshalStructRoundTrips() {
        var sample = new Sample { Id = 42, Value = 3.25 };
        byte[] arr = MarshalStructToBytes(sample);
        // With default packing Sample is 4 bytes of int, 4 bytes of padding and 8 bytes of double,
        // so 16 bytes.
        Assert.Equal(Marshal.SizeOf<Sample>(), arr.Length);
        Assert.Equal(sample, MarshalBytesToStruct<Sample>(arr));
        var named = new Named { Name = "name", Id = 7 };
        Assert.Equal(named, MarshalBytesToStruct<Named>(MarshalStructToBytes(named)));
    }
}
