// Part of the macOS stand-in: AppKit's images (blank bitmaps; PNG data is real, written by a tiny encoder).
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSBitmapImageFileType : ulong { Tiff = 0, Bmp = 1, Gif = 2, Jpeg = 3, Png = 4, Jpeg2000 = 5 }

    public class NSImage : NSObject
    {
        readonly List<NSImageRep> _reps = new();
        public NSImage() { }
        /// <summary>An image of the file (not read: the stand-in draws nothing).</summary>
        public NSImage(string fileName) { FileName = fileName; }
        public NSImage(CGSize size) { Size = size; }
        public string FileName { get; }
        public string Name { get; set; }
        public CGSize Size { get; set; }
        public bool Template { get; set; }
        public NSImageRep[] Representations() => _reps.ToArray();
        public void AddRepresentation(NSImageRep imageRep) => _reps.Add(imageRep);

        /// <summary>The stand-in's TIFF data carries the image's first bitmap itself (no TIFF bytes); ImageRepFromData gives it back.</summary>
        public NSData AsTiff() => new([]) { Payload = _reps.OfType<NSBitmapImageRep>().FirstOrDefault() };

        internal static NSImage Blank(params int[] sizes)
        {
            var image = new NSImage(new CGSize(sizes.Max(), sizes.Max()));
            foreach (var s in sizes) image.AddRepresentation(new NSBitmapImageRep(s, s));
            return image;
        }
    }

    public class NSImageRep : NSObject
    {
        public nint PixelsWide { get; protected set; }
        public nint PixelsHigh { get; protected set; }
        public CGSize Size { get; set; }
        /// <summary>
        /// Data not made by AsTiff gives null here; AppKit decodes the bytes instead.
        /// </summary>
        public static NSImageRep ImageRepFromData(NSData data) => data.Payload as NSImageRep;
    }

    public class NSBitmapImageRep : NSImageRep
    {
        readonly byte[] _rgba; // transparent black: nothing is drawn

        internal NSBitmapImageRep(int width, int height)
        {
            PixelsWide = width;
            PixelsHigh = height;
            Size = new CGSize(width, height);
            _rgba = new byte[width * height * 4];
        }

        /// <summary>
        /// Only PNG is written here; AppKit also encodes TIFF, BMP, GIF, JPEG and JPEG 2000.
        /// </summary>
        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
            => storageType == NSBitmapImageFileType.Png ? NSData.FromArray(Png((int)PixelsWide, (int)PixelsHigh, _rgba))
                : throw new NotSupportedException($"The stand-in writes PNG only, not {storageType}");

        static byte[] Png(int width, int height, byte[] rgba)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0); // filter: none
                raw.Write(rgba, y * width * 4, width * 4);
            }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            var png = new MemoryStream();
            png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            Span<byte> n = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length);
            s.Write(n);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(n, Crc32(body));
            s.Write(n);
        }

        static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
