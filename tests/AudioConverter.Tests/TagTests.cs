/*
 * Checks tags end to end. Open reads title, artists, genres, year, track, pictures and rating from
 * an MP3 tagged through TagLib. SetID3Tags writes the same fields into a freshly converted MP3,
 * and a second converter opens it to read them back. RatingStars and TagRating convert between
 * half stars and the 0 to 255 popularimeter value, and ClearTag and ClearAllTags remove tags from
 * the file on disk.
 */
using AudioConverter.Lib;
using CSID3Tags.Core;
using Options.Core;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Xunit;

namespace AudioConverter.Tests
{
    public class TagTests
    {
        /// <summary>
        /// Owner name of the popularimeter frame that holds the rating the converter reads and
        /// writes.
        /// </summary>
        const string RatingUser = "Windows Media Player 9 Series";

        /// <summary>
        /// Writes an 8 by 6 PNG of one color; the size and color let the tests tell pictures apart
        /// after reading them back.
        /// </summary>
        static string Png(string name, Color color)
        {
            string file = Audio.TempFile(name);
            using (var bitmap = new Bitmap(8, 6))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void OpenReadsTagsPictureAndRating()
        {
            string file = Audio.Mp3("tagged.mp3", 1);
            using (var mp3 = TagLib.File.Create(file))
            {
                mp3.Tag.Title = "Title";
                mp3.Tag.Performers = new[] { "Artist" };
                mp3.Tag.Genres = new[] { "Jazz", "Blues" };
                mp3.Tag.Year = 1999;
                mp3.Tag.Track = 7;
                mp3.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(Png("cover.png", Color.Red)) { Type = TagLib.PictureType.FrontCover } };
                // Creates the popularimeter frame under RatingUser and stores 196 in it.
                TagLib.Id3v2.PopularimeterFrame.Get((TagLib.Id3v2.Tag)mp3.GetTag(TagLib.TagTypes.Id3v2), RatingUser, true).Rating = 196;
                mp3.Save();
            }
            var converter = new AudioConvert();

            Assert.True(converter.Open(file));

            Assert.Equal("Title", converter.TagTitle);
            Assert.Equal(new[] { "Artist" }, converter.TagArtists);
            Assert.Equal(new[] { "Jazz", "Blues" }, converter.TagGenres);
            Assert.Equal("1999", converter.TagYear);
            // TagTrack is unsigned, hence 7u.
            Assert.Equal(7u, converter.TagTrack);
            var picture = Assert.Single(converter.TagImages);
            Assert.Equal(TagLib.PictureType.FrontCover, picture.Type);
            // Mine_Type is the property's name as it stands.
            Assert.Equal("image/png", picture.Mine_Type);
            Assert.Equal(new Size(8, 6), picture.Image.Size);
            Assert.Equal(196, converter.TagRating);
            // A rating of 196 reads as 4 stars.
            Assert.Equal(4f, converter.RatingStars);

            // The lists hold the tags of the file opened last
            Assert.True(converter.Open(Audio.Mp3("untagged.mp3", 1)));
            // Each list is empty, not still holding the entries of the first file.
            Assert.Empty(converter.TagArtists);
            Assert.Empty(converter.TagGenres);
            Assert.Empty(converter.TagImages);
        }

        [Fact]
        public void SetID3TagsWritesTagsPicturesAndRatingToConvertedMp3()
        {
            var converter = new AudioConvert { Format = Format.MP3, DestinatioFile = Audio.TempFile("tags.mp3") };
            converter.SourceFiles.Add(new SourceFile(Audio.Sine("tags.wav", 1)));
            // Tags are written after Convert ends, into the file it produced.
            Assert.Null(Audio.Convert(converter));
            converter.TagTitle = "Written";
            converter.TagArtists.Add("Writer");
            converter.TagGenres.Add("Rock");
            converter.TagYear = "2024";
            converter.TagTrack = 3;
            // The picture is added to TagImages directly, with its own description and type.
            converter.TagImages.Add(new ImageTag(new Bitmap(Png("back.png", Color.Blue)), "image/png", "back", TagLib.PictureType.BackCover));
            // AddImageFromFile adds the second picture, which comes back as FrontCover.
            converter.AddImageFromFile(Png("front.png", Color.Green));
            // 3.5 stars is stored as a rating of 180, as checked below.
            converter.RatingStars = 3.5f;

            converter.SetID3Tags(converter.DestinatioFile);

            var reader = new AudioConvert();
            Assert.True(reader.Open(converter.DestinatioFile));
            Assert.Equal("Written", reader.TagTitle);
            Assert.Equal(new[] { "Writer" }, reader.TagArtists);
            Assert.Equal(new[] { "Rock" }, reader.TagGenres);
            Assert.Equal("2024", reader.TagYear);
            Assert.Equal(3u, reader.TagTrack);
            // Pictures come back in the order they were added.
            Assert.Equal(new[] { TagLib.PictureType.BackCover, TagLib.PictureType.FrontCover }, reader.TagImages.Select(image => image.Type).ToArray());
            Assert.Equal(new[] { "back", "torsavan.example" }, reader.TagImages.Select(image => image.Description).ToArray());
            // The pixel shows that the image data was written, not only its type.
            Assert.Equal(Color.Green.ToArgb(), ((Bitmap)reader.TagImages[1].Image).GetPixel(1, 1).ToArgb());
            Assert.Equal(180, reader.TagRating);
        }

        [Fact]
        public void RatingStarsAndTagRatingAgree()
        {
            var converter = new AudioConvert();
            // Every half step from 0 to 5 reads back exactly as it was set.
            for (float stars = 0; stars <= 5; stars += 0.5f)
            {
                converter.RatingStars = stars;
                Assert.Equal(stars, converter.RatingStars);
            }
            // 22 gives half a star and 23 a whole star, so the step between the two lies at that
            // value.
            converter.TagRating = 22;
            Assert.Equal(0.5f, converter.RatingStars);
            converter.TagRating = 23;
            Assert.Equal(1f, converter.RatingStars);
            // 0.7 is not a half step, and the stored rating becomes 0.
            converter.RatingStars = 0.7f;
            Assert.Equal(0, converter.TagRating);
        }

        [Fact]
        public void ClearTagAndClearAllTagsRemoveTags()
        {
            string file = Audio.Mp3("cleared.mp3", 1);
            using (var mp3 = TagLib.File.Create(file))
            {
                // Creates both tag kinds on disk so that each clear can be seen on its own.
                mp3.GetTag(TagLib.TagTypes.Id3v1, true);
                mp3.GetTag(TagLib.TagTypes.Id3v2, true);
                mp3.Tag.Title = "Title";
                mp3.Save();
            }
            var converter = new AudioConvert();

            // ClearTag takes the library's own TagTypes, not TagLib's; removing Id3v2 leaves only
            // Id3v1 on disk.
            converter.ClearTag(file, CSID3Tags.Core.TagTypes.Id3v2);
            using (var mp3 = TagLib.File.Create(file))
                Assert.Equal(TagLib.TagTypes.Id3v1, mp3.TagTypesOnDisk);

            // ClearAllTags removes the remaining Id3v1 tag, leaving none.
            converter.ClearAllTags(file);
            using (var mp3 = TagLib.File.Create(file))
                Assert.Equal(TagLib.TagTypes.None, mp3.TagTypesOnDisk);
        }
    }
}
