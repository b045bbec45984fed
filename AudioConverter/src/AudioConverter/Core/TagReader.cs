/*
 * Reads the ID3v1 tag from the last 128 bytes of a file and turns its text fields into TagItem
 * entries. The bytes are pinned and marshalled onto StructID3v1, whose fields add up to exactly
 * those 128 bytes. FieldText strips the padding, and only non-empty fields are kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace AudioConverter.Core
{
    class TagReader
    {
        /// <summary>
        /// Sequential layout with one byte per char under the default ANSI marshalling:
        /// 3+30+30+30+4+28 text bytes, plus Filler, Track and Genre, for 128 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        sealed class StructID3v1
        {
            //ID3v1 tag
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] Tag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] Title;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] Artist;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] Album;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] Year;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            public char[] Comments;
            public byte Filler;
            public byte Track;
            public byte Genre;
        }

        static string FieldText(char[] field)
        {
            // Drops NUL and space padding at both ends; a field made only of padding becomes
            // empty, so the caller leaves it out.
            return new string(field).Trim('\0', ' ');
        }

        // Returns the ID3v1 tag items, or null when the file has no ID3v1 tag
        public static List<TagItem> ReadID3v1(string strFile)
        {
            var btTag = new byte[128];
            var tagStruct = new StructID3v1();
            var tag = new List<TagItem>();
            using (var strm = new FileStream(strFile, FileMode.Open, FileAccess.Read))
            {
                // A file shorter than 128 bytes makes this seek land before the start, and the
                // seek throws.
                strm.Seek(-128, SeekOrigin.End);
                strm.Read(btTag, 0, 128);
                strm.Close();
            }
            var handle = GCHandle.Alloc(btTag, GCHandleType.Pinned);
            // Pinning keeps the array at a fixed address while PtrToStructure copies the bytes
            // into tagStruct.
            Marshal.PtrToStructure(handle.AddrOfPinnedObject(), tagStruct);
            handle.Free();
            // The tag marker is compared case-insensitively.
            if (string.Equals(new string(tagStruct.Tag), "TAG", System.StringComparison.OrdinalIgnoreCase))
            {
                // A typical paradigm for reading a ID3 Tag
                if (FieldText(tagStruct.Title).Length > 0) tag.Add(new TagItem("Title", FieldText(tagStruct.Title)));

                if (FieldText(tagStruct.Artist).Length > 0) tag.Add(new TagItem("Artist", FieldText(tagStruct.Artist)));

                if (FieldText(tagStruct.Album).Length > 0) tag.Add(new TagItem("Album", FieldText(tagStruct.Album)));

                if (FieldText(tagStruct.Year).Length > 0) tag.Add(new TagItem("Year", FieldText(tagStruct.Year)));

                // ID3v1.0: a nonzero filler byte means the comment takes all 30 bytes and there is no track
                if (tagStruct.Filler != 0) tagStruct.Comments = (new string(tagStruct.Comments) + (char)tagStruct.Filler + (char)tagStruct.Track).ToCharArray();

                if (FieldText(tagStruct.Comments).Length > 0) tag.Add(new TagItem("Comments", FieldText(tagStruct.Comments)));

                // A zero Filler with a nonzero Track is the ID3v1.1 form; a track value of 0 means
                // no track is recorded.
                if (tagStruct.Filler == 0 && tagStruct.Track > 0)
                    tag.Add(new TagItem("Track", System.Convert.ToString(tagStruct.Track)));

                return tag;
            }
            // A file without the marker yields null, not an empty list.
            return null;
        }
    }
}
