/*
 * Turns a string into a MemoryStream rewound to its start, written with StreamWriter's default
 * UTF-8 encoding without a byte order mark.
 */
using System.IO;

namespace LicenseUtils.Client.ExtensionMethods
{
    public static class StringToStreamExtension
    {
        public static Stream ToStream(this string str)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            // The writer is not disposed, because disposing it would close the returned stream.
            stream.Position = 0;
            return stream;
        }
    }
}
