/*
 * ImageType values 0x00 to 0x14 follow the ID3v2 attached-picture type byte, so a member can be
 * written directly as that byte. Apart from None and AllTags, each TagTypes member is a single
 * bit, so kinds combine with bitwise OR, e.g. Id3v1 | Id3v2 is 0x6. AllTags sets all 32 bits.
 */
namespace CSID3Tags.Core
{
    public enum ImageType
    {
        Other=0x00,
        FileIcon=0x01,
        OtherFileIcon=0x02,
        FrontCover=0x03,
        BackCover=0x04,
        LeafletPage=0x05,
        Media=0x06,
        LeadArtist=0x07,
        Artist=0x08,
        Conductor=0x09,
        Band=0x0A,
        Composer=0x0B,
        Lyricist=0x0C,
        RecordingLocation=0x0D,
        DuringRecording=0x0E,
        DuringPerformance=0x0F,
        MovieScreenCapture=0x10,
        ColoredFish=0x11,
        Illustration=0x12,
        BandLogo=0x13,
        PublisherLogo=0x14,
    }

    public enum TagTypes : uint
    {
        None = 0x0,
        Xiph = 0x1,
        Id3v1 = 0x2,
        Id3v2 = 0x4,
        Ape = 0x8,
        Apple = 0x10,
        Asf = 0x20,
        RiffInfo = 0x40,
        MovieId = 0x80,
        DivX = 0x100,
        FlacMetadata = 0x200,
        TiffIFD = 0x400,
        AudibleMetadata = 0x400,
        XMP = 0x800,
        JpegComment = 0x1000,
        GifComment = 0x2000,
        Png = 0x4000,
        IPTCIIM = 0x8000,
        AllTags = 0xFFFFFFFF,
    }
}
