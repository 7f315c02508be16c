/*
 * Runs each command-line argument through every TextEncoding value and prints the bytes as hex
 * beside the decoded text. It then serializes the whole argument list three ways (plain, Deflate
 * and GZip) and prints each byte count with the words read back. Finally it marshals a small
 * struct to raw bytes and back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static vApus.Monitor.Sources.Util.SerializationHelper;

/// <summary>
/// Sequential layout keeps X before Y in memory, so the printed marshalled bytes follow that field
/// order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
struct Point {
    public int X;
    public double Y;
}

static class Program {
    static void Main(string[] args) {
        var words = new List<string>(args);

        foreach (string word in words)
            foreach (TextEncoding encoding in Enum.GetValues<TextEncoding>()) {
                byte[] bytes = Encode(word, encoding);
                // BitConverter.ToString prints bytes as dash-separated hex pairs, for example
                // "61-62" for "ab" in UTF8.
                Console.WriteLine($"{encoding}: '{word}' -> {BitConverter.ToString(bytes)} -> '{Decode(bytes, encoding)}'");
            }

        byte[] plain = Serialize(words);
        Console.WriteLine($"Serialize: {plain.Length} bytes -> {string.Join(" ", Deserialize<List<string>>(plain))}");
        byte[] deflate = SerializeDeflate(words);
        Console.WriteLine($"SerializeDeflate: {deflate.Length} bytes -> {string.Join(" ", DeserializeDeflate<List<string>>(deflate))}");
        byte[] gzip = SerializeGZip(words);
        // DeserializeGzip takes no type argument here, so its result has to be cast back to the
        // list type.
        Console.WriteLine($"SerializeGZip: {gzip.Length} bytes -> {string.Join(" ", (List<string>)DeserializeGzip(gzip))}");

        // X is set to the argument count, so an empty command line gives X = 0 and the encoding
        // loop prints nothing.
        var point = new Point { X = words.Count, Y = 0.5 };
        byte[] marshalled = MarshalStructToBytes(point);
        Point back = MarshalBytesToStruct<Point>(marshalled);
        Console.WriteLine($"Marshal: {{X={point.X}, Y={point.Y}}} -> {BitConverter.ToString(marshalled)} -> {{X={back.X}, Y={back.Y}}}");
    }
}
