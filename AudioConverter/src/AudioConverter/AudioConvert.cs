/*
 * Converts one or more audio sources into a single output file on a BackgroundWorker, and reads
 * and writes the tag metadata of audio files. Convert starts the worker, and DoWork picks one of
 * three pipelines by Format: a WaveWriter for WAV, an AudioEncoder for ACM, APE or OGG, or a
 * MediaFoundationEncoder for the rest. Each pipeline decodes the entries of SourceFiles in order,
 * resamples and remixes them, and streams the bytes into one shared encoder. Progress goes back
 * through ReportProgress, whose percentage slot carries a worker state code; ProgressChanged turns
 * those codes into the public events and sets OperationState to Ready, which the worker waits for
 * before it returns. Open fills FileProperties and the Tag* properties from a source file,
 * SetID3Tags writes those properties to a destination file, and the Get* helpers list enum
 * descriptions and ACM codec choices.
 */
using AudioConverter.Core;
using AudioReader.Core;
using CSCore;
using CSCore.Codecs;
using CSCore.Codecs.WAV;
using CSCore.Ffmpeg;
using CSCore.MediaFoundation;
using CSID3Tags.Core;
using Microsoft.Win32;
using Options.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using TagLib;
using TagLib.Id3v2;

namespace AudioConverter.Lib
{
    /// <summary>
    /// Exposes the conversion settings and tag values as properties and raises its public events
    /// from the worker's ProgressChanged handler. It keeps one MessageArgs instance that every
    /// error report fills and passes on, so an error handler that keeps the argument sees it
    /// overwritten by the next error.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(AudioConvert), "Icons.AudioConverterToolbox.png")]
    public class AudioConvert
    {
        /// <summary>
        /// Conversion progress event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ConvertProgressEventHandler(object sender, PercentArgs e);

        /// <summary>
        /// Conversion error event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ConvertErrorEventHandler(object sender, MessageArgs e);

        /// <summary>
        /// Conversion start event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ConvertStartEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Conversion done event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ConvertDoneEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Conversion aborted event.
        /// </summary>
        public delegate void ConvertAbortedEventHandler();

        /// <summary>
        /// Event for the progress status.
        /// </summary>
        [Category("AudioConverter")]
        public event ConvertProgressEventHandler ConvertProgress;
    
        /// <summary>
        /// Event for errors.
        /// </summary>
        [Category("AudioConverter")]
        public event ConvertErrorEventHandler ConvertError;

        /// <summary>
        /// Event for start conversion.
        /// </summary>
        [Category("AudioConverter")]
        public event ConvertStartEventHandler ConvertStart;

        /// <summary>
        /// Event for done conversion.
        /// </summary>
        [Category("AudioConverter")]
        public event ConvertDoneEventHandler ConvertDone;

        /// <summary>
        /// Event for aborted conversion.
        /// </summary>
        [Category("AudioConverter")]
        public event ConvertAbortedEventHandler ConvertAborted;

        #region "Member"

        /// <summary>
        /// State of the operation.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public OperationState OperationState { get; set; } = OperationState.Ready;
        
        /// <summary>
        /// List with properties of source file.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public FileProperties FileProperties { get; set; } = new FileProperties();
        
        /// <summary>
        /// List with files for converting.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public List<SourceFile> SourceFiles { get; set; } = new List<SourceFile>();

        /// <summary>
        /// Font for images.
        /// </summary>
        private Font _defaultFont = new Font("Segoe UI", 8f);
        
        /// <summary>
        /// Container to the OGG encoder wrapper.
        /// </summary>
        private EncoderOGG m_clsEncOGG = new EncoderOGG();

        /// <summary>
        /// Container to the APE encoder wrapper.
        /// </summary>
        private EncoderAPE m_clsEncAPE = new EncoderAPE();

        /// <summary>
        /// Container to the ACM encoder wrapper.
        /// </summary>
        private EncoderACM m_clsEncACM = new EncoderACM();

        /// <summary>
        /// PercentArgs container.
        /// </summary>
        public readonly PercentArgs PercentArgs = new PercentArgs();
        
        /// <summary>
        /// MessageArgs container.
        /// </summary>
        public readonly MessageArgs MessageArgs = new MessageArgs();

        /// <summary>
        /// Background worker for convertion.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// State of the worker.
        /// </summary>
        private int WORKER_STATE = -1;

        /// <summary>
        /// Worker started.
        /// </summary>
        const int WORKER_STATE_START = 1;      

        /// <summary>
        /// Worker progress.
        /// </summary>
        const int WORKER_STATE_PROGRESS = 2;

        /// <summary>
        /// Worker done.
        /// </summary>
        const int WORKER_STATE_DONE = 3;

        /// <summary>
        /// Worker aborted.
        /// </summary>
        const int WORKER_STATE_ABORTED = 4;
        
        /// <summary>
        /// Worker error.
        /// </summary>
        const int WORKER_STATE_ERROR = 5;

        /// <summary>
        /// Flag for stop.
        /// </summary>
        private bool _bStop = false;

        /// <summary>
        /// Flag for pause.
        /// </summary>
        private bool _bPause = false;

        /// <summary>
        /// Components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Current track.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public int CurrentTrack { get; private set; }

        /// <summary>
        /// File for reading of ID3 tags.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        private string FileNameID3Tags { get; set; }

        #endregion

        #region "Properties for ID3v2 Tags e.g the properties for tagging the result file"
        /// <summary>
        /// Format of the destination audio file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The format of the destination audio file."), DisplayName("Format"), DefaultValue(Format.MP3)]
        public Format Format { get; set; } = Format.MP3;
        
        /// <summary>
        /// Bitrate of the destination audio file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The bitrate of the destination audio file."), DisplayName("Bitrate"), DefaultValue(Bitrate.bitrate192), TypeConverter(typeof(EnumDescriptionConverter))]
        public Bitrate Bitrate { get; set; } = Bitrate.bitrate192;

        /// <summary>
        /// Set the bitrate of the destination audio file by value.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("Set the bitrate of the destination audio file by value."), DisplayName("BitrateVal"), DefaultValue(192), TypeConverter(typeof(EnumDescriptionConverter))]
        public int BitrateVal { get; set; }
        
        /// <summary>
        /// Samplerate of the destination audio file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The samplerate of the destination audio file."), DisplayName("Samplerate"), DefaultValue(Samplerate.esamples44100), TypeConverter(typeof(EnumDescriptionConverter))]
        public Samplerate Samplerate { get; set; } = Samplerate.esamples44100;

        /// <summary>
        /// The samplerate of the destination audio file by value.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The samplerate of the destination audio file by value."), DisplayName("SamplerateVal"), DefaultValue(44100), TypeConverter(typeof(EnumDescriptionConverter))]
        public int SamplerateVal { get; set; }

        /// <summary>
        /// The destination file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The destination file."), DisplayName("DestinatioFile"), Editor(typeof(FileSaveAsTypeEditor), typeof(UITypeEditor))]
        public string DestinatioFile { get; set; }

        /// <summary>
        /// Bits of the destination audio file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The bit-depth of the destination audio file (for WAV format only)."), DisplayName("Bits"), DefaultValue(Bits.bits16), TypeConverter(typeof(EnumDescriptionConverter))]
        public Bits Bits { get; set; } = Bits.bits16;

        /// <summary>
        /// Channels of the destination audio file.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The channels of the destination audio file."), DisplayName("Channels"), DefaultValue(Channels.channels2), TypeConverter(typeof(EnumDescriptionConverter))]
        public Channels Channels { get; set; } = Channels.channels2;
 
        /// <summary>
        /// The decoding mode of the operation.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The decoding mode of the operation."), DisplayName("DecodeMode"), DefaultValue(DecodeMode.LocalCodecs), TypeConverter(typeof(EnumDescriptionConverter))]
        public DecodeMode DecodeMode { get; set; } = DecodeMode.LocalCodecs;

        /// <summary>
        /// The selected ACM tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The selected ACM tag (for ACM encoding). The default tag is PCM."), DefaultValue("PCM"), DisplayName("ACMTag")]
        public string ACMTag { get; set; } = "PCM";

        /// <summary>
        /// The selected ACM format of the selected ACM tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The selected ACM format of the selected ACM tag(for ACM encoding). The default format is 44.100 kHz, 16 Bit, Stereo."), DefaultValue("44.100 kHz, 16 Bit, Stereo"), DisplayName("ACMFormat")]
        public string ACMFormat { get; set; } = "44.100 kHz, 16 Bit, Stereo";

        /// <summary>
        /// TagComposers tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("A list of strings for the TagComposers of the opened multimedia file."), DisplayName("TagComposers")]
        public List<string> TagComposers { get; set; } = new List<string>();

        /// <summary>
        /// TagArtists tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("A list of strings for the TagArtists of the opened multimedia file."), DisplayName("TagArtists")]
        public List<string> TagArtists { get; set; } = new List<string>();

        /// <summary>
        /// TagPerformers tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("A list of strings for the TagPerformers of the opened multimedia file. In some cases this tag will be the TagArtists tag."), DisplayName("TagPerformers")]
        public List<string> TagPerformers { get; set; } = new List<string>();

        /// <summary>
        /// TagGenres tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("A list of strings for the TagGenres of the opened multimedia file."), DisplayName("TagGenres")]
        public List<string> TagGenres { get; set; } = new List<string>();

        /// <summary>
        /// TagTitle tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The TagTitle tag of the opened multimedia file."), DisplayName("TagTitle")]
        public string TagTitle { get; set; }

        /// <summary>
        /// TagLyrics tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The lyrics of the opened multimedia file."), DisplayName("TagLyrics")]
        public string TagLyrics { get; set; }

        /// <summary>
        /// TagAlbum tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The album name of the opened multimedia file."), DisplayName("TagAlbum")]
        public string TagAlbum { get; set; }

        /// <summary>
        /// TagComment tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The comment of the opened multimedia file."), DisplayName("TagComment")]
        public string TagComment { get; set; }

        /// <summary>
        /// TagCopyright tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The copyright of the opened multimedia file."), DisplayName("TagCopyright")]
        public string TagCopyright { get; set; }

        /// <summary>
        /// TagYear tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The created year of the opened multimedia file."), DisplayName("TagYear")]
        public string TagYear { get; set; }

        /// <summary>
        /// TagTrack tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The Track number of the opened multimedia file."), DisplayName("TagTrack")]
        public uint TagTrack { get; set; }

        /// <summary>
        /// TagImages tag.
        /// </summary>
        [Browsable(false), ReadOnly(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public List<ImageTag> TagImages { get; set; } = new List<ImageTag>();

        /// <summary>
        /// RatingUser tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The user of the rating tag. The default value is: \"Windows Media Player 9 Series\"."), DefaultValue("Windows Media Player 9 Series"), DisplayName("RatingUser")]
        public string RatingUser { get; set; } = "Windows Media Player 9 Series";

        /// <summary>
        /// TagRating tag.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The rating value of the opened multimedia file. This value can be 0 (unrated) to 255 (best)."), DisplayName("TagRating")]
        public short TagRating { get; set; }

        /// <summary>
        /// TagRating stars.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("AudioConverter"), Description("The rating stars of the opened multimedia file. This value can be 0 (unrated) to 5 (best)."), DisplayName("RatingStars")]
        public float RatingStars { get => GetRatingStars(); set { Console.WriteLine(value); TagRating = SetRatingStars(value); } }

        /// <summary>
        /// Converts a high resolution rating to stars.
        /// </summary>
        /// <returns></returns>
        private float GetRatingStars()
        {
            // Maps the 0–255 rating to half-star steps by range. For example, 0 gives 0, 1 gives 1
            // star, 15 falls in 2–22 and gives 0.5, 100 falls in 96–127 and gives 2.5, 200 gives 4
            // and 255 gives 5. Values outside 0–255, which the short property can still hold (such
            // as -5 or 300), fall through to 0.
            if (TagRating == 0)
                return 0f;
            else if (TagRating == 1)
                return 1f;
            else if (TagRating >= 2 && TagRating <= 22)
                return 0.5f;
            else if (TagRating >= 23 && TagRating <= 31)
                return 1f;
            else if (TagRating >= 32 && TagRating <= 63)
                return 1.5f;
            else if (TagRating >= 64 && TagRating <= 95)
                return 2f;
            else if (TagRating >= 96 && TagRating <= 127)
                return 2.5f;
            else if (TagRating >= 128 && TagRating <= 159)
                return 3f;
            else if (TagRating >= 160 && TagRating <= 195)
                return 3.5f;
            else if (TagRating >= 196 && TagRating <= 223)
                return 4f;
            else if (TagRating >= 224 && TagRating <= 254)
                return 4.5f;
            else if (TagRating == 255)
                return 5f;
            else
                return 0f;
        }
        /// <summary>
        /// Converts stars to high resolution rating.
        /// </summary>
        /// <param name="ratingstars"></param>
        /// <returns></returns>
        private short SetRatingStars(float ratingstars)
        {
            // Turns a star value back into one rating that lies inside the matching range of
            // GetRatingStars, so a round trip keeps the stars: 3.5 becomes 180, which reads back
            // as 3.5, and 1 becomes 1, which reads back as 1. Matching uses exact float equality,
            // so only 0 to 5 in half steps are recognized; any other value, such as 2.7, yields 0.
            if (ratingstars == 0f)
                return 0;
            else if (ratingstars == 1f)
                return 1;
            else if (ratingstars == 0.5f)
                return 11;
            else if (ratingstars == 1f)
                return 28;
            else if (ratingstars == 1.5f)
                return 48;
            else if (ratingstars == 2f)
                return 80;
            else if (ratingstars == 2.5f)
                return 110;
            else if (ratingstars == 3f)
                return 140;
            else if (ratingstars == 3.5f)
                return 180;
            else if (ratingstars == 4f)
                return 210;
            else if (ratingstars == 4.5f)
                return 240;
            else if (ratingstars == 5f)
                return 255;
            else
                return 0;
        }

        #endregion

        #region "Constructor and destructor"
        /// <summary>
        /// Initializes the background worker.
        /// </summary>
        public AudioConvert()
        {
            // Wires the worker before any conversion can start, because Convert only calls
            // RunWorkerAsync and relies on these handlers already being attached.
            try
            {
                // Needed for the CancelAsync call in the error branch of ProgressChanged, which
                // BackgroundWorker rejects with InvalidOperationException when cancellation
                // support is off.
                backgroundWorker.WorkerSupportsCancellation = true;
                // Must be true, because every conversion method reports its state through
                // ReportProgress, which throws InvalidOperationException when progress reporting
                // is off.
                backgroundWorker.WorkerReportsProgress = true;
                // DoWork runs on a thread pool thread, so the conversion methods read the settings
                // and the stop and pause flags while Cancel, Pause and Resume set those flags from
                // the caller's thread.
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                // BackgroundWorker posts ProgressChanged to the synchronization context captured
                // by RunWorkerAsync. The public events are therefore raised on the caller's thread
                // when it has such a context, for example a UI thread, and on a pool thread
                // otherwise.
                backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                // End-of-run events are raised from ProgressChanged through the DONE, ABORTED and
                // ERROR codes, not from this completion handler.
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            }
            catch (Exception ex)
            {
                // Any failure here is reported through ConvertError, but no subscriber can be
                // attached yet, because the constructor has not returned.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Releases the background worker.
        /// </summary>
        ~AudioConvert()
        {
            // Runs on the finalizer thread, so a ConvertError raised from here reaches its
            // handlers on that thread, outside any synchronization context.
            try
            {
                backgroundWorker.Dispose();
                backgroundWorker = null;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Can be used to set manual error messages.
        /// </summary>
        /// <param name="ex"></param>
        private void RaiseError(Exception ex)
        {
            // Writes the message to the console, copies the message and HResult into the shared
            // MessageArgs, and raises ConvertError synchronously on the calling thread. With no
            // handler attached, the error only reaches the console.
            try
            {
                Console.WriteLine(ex.Message);
                MessageArgs.String = ex.Message;
                MessageArgs.Number = ex.HResult;
                ConvertError?.Invoke(this, MessageArgs);
            }
            catch (Exception e)
            {
                // Reached when a ConvertError handler throws. The original exception's details are
                // sent again, so the handlers run a second time; if that call throws too, the new
                // exception propagates to the caller after the finally block has run.
                Console.WriteLine(e.Message);
                MessageArgs.String = ex.Message;
                MessageArgs.Number = ex.HResult;
                ConvertError?.Invoke(this, MessageArgs);
            }
            finally
            {
                // Every path through here resets the track counter to 0. That includes errors from
                // Supported, Seekable, Open, Convert and the Get* lists, not only errors during
                // conversion.
                CurrentTrack = 0;
            }
        }

        /// <summary>
        /// Wrapper of the encoders for the ACM, OGG and APE.
        /// </summary>
        /// <returns></returns>
        private Core.AudioEncoder GetEncCls()
        {
            // Each call builds new encoder objects and configures only the one chosen by Format.
            EncoderOGG encOGG = new EncoderOGG();
            EncoderAPE encAPE = new EncoderAPE();
            EncoderACM encACM = new EncoderACM();

            // ACM is the fallback. Any Format other than OGG or APE returns the ACM encoder, but
            // only the ACM case runs the ACM setup below.
            Core.AudioEncoder encinstance = encACM;

            switch (Format)
            {
                case Format.ACM:
                    // The shared ACM tag table is filled lazily. If nothing has been enumerated
                    // yet, GetACMTags enumerates codecs for PCM input, using the current
                    // Samplerate, Channels and Bits enum values cast to numbers, before the named
                    // tag and format are resolved.
                    if (cACM.acmTags.Count == 0)
                        GetACMTags(ACM_FORMAT.ACM_FORMATENUMF_CONVERT, WinAPI_WinMM.WAVE_FORMAT_PCM, (int)Samplerate, (short)Channels, (short)Bits);
                    // Passes the ACMTag and ACMFormat strings to select the wave format from the
                    // enumerated table. These are the same names that GetACMTags and GetACMFormats
                    // return.
                    cACM.GetWFX(ACMTag, ACMFormat);
                    encinstance = encACM;
                    break;
                case Format.OGG:
                    // A positive BitrateVal wins; otherwise the Bitrate enum value is used. The
                    // figure is multiplied by 1000, so 192 becomes 192000 for each of the three
                    // limits below.
                    int bitrate = BitrateVal > 0 ? BitrateVal : (int)Bitrate;
                    // Bitrate mode, with maximum, minimum and nominal all set to the same value,
                    // gives the OGG encoder a single target rate.
                    encOGG.Mode = EncoderOGG.OggEncoderMode.Bitrate;
                    encOGG.BitrateMax = bitrate * 1000;
                    encOGG.BitrateMin = bitrate * 1000;
                    encOGG.BitrateNominal = bitrate * 1000;
                    encinstance = encOGG;
                    break;
                case Format.APE:
                    // In this method APE takes no bitrate or samplerate setting; only the
                    // compression level is set.
                    encAPE.CompressionLevel = EncoderAPE.APE_COMPRESSION_LEVELS.COMPRESSION_LEVEL_NORMAL;
                    encinstance = encAPE;
                    break;
                default:
                    break;
            }

            return encinstance;
        }

        /// <summary>
        /// Convert function for the ACM, OGG and APE coded files.
        /// </summary>
        private void ConvertACM_APE_OGG()
        {
            // Runs on the worker thread. Source and encoder are declared outside the try so that
            // the catch block can close the encoder and dispose whichever decoder is open when
            // something fails.
            CSCore.IWaveSource source = null;
            Core.AudioEncoder encinstance = null;

            try
            {
                // trackcount is passed by reference to every Encode call and carried across all
                // tracks of one run.
                int trackcount = 0;
                // total_secs starts as the sum of every entry's To, and entries whose To is zero
                // add their real length later, once their file is opened. before_total_secs
                // collects the lengths of finished tracks so the percentage can span the whole
                // job.
                long total_secs = 0;
                long before_total_secs = 0;
                // Set when the read position reaches the current entry's To, and reset for each
                // entry.
                bool bLimitReached = false;

                // Get the total seconds of each track.
                foreach (SourceFile entry in SourceFiles)
                    total_secs = total_secs + (long)entry.To.TotalSeconds;

                // Test suitability for samplerate.
                int samplerate;
                // A positive SamplerateVal overrides the Samplerate enum, so 48000 here beats
                // whatever the enum holds. Zero or a negative value falls back to the enum.
                if (SamplerateVal > 0)
                    samplerate = SamplerateVal;
                else
                    samplerate = (int)Samplerate;

                // Create the codec and decoder streams for input if the input file is a CDA file:

                if (Path.GetExtension(SourceFiles[0].File) == ".cda")
                    source = new AudioReader.Core.AudioCDReader(SourceFiles[0].File);
                else if(DecodeMode == DecodeMode.FFMpeg)
                    source = new FfmpegDecoder(SourceFiles[0].File);
                else
                    source = CodecFactory.Instance.GetCodec(SourceFiles[0].File);

                // Decoding SourceFiles[0] at this point only produces the target wave format for
                // encoder Init. That decoder is disposed before the copy loop, which reopens every
                // file including the first. An empty SourceFiles list throws at the index, and the
                // catch reports it as a worker error. OGG is converted to 32-bit samples and ACM
                // and APE to 16-bit, and Init takes its bit depth from this source.
                source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource(Format != Format.OGG ? 16 : 32);

                // channels2 forces stereo, channels1 forces mono, and any other Channels value
                // keeps the decoder's own channel count.
                if (Channels == Channels.channels2)
                    source = source.ToStereo();
                if (Channels == Channels.channels1)
                    source = source.ToMono();

                // The encoder receives these tag names with empty values. The values of the Tag*
                // properties are not passed here; SetID3Tags writes them to a finished file
                // separately.
                List<TagItem> frameTags = new List<TagItem>();
                frameTags.Add(new TagItem("artist", ""));
                frameTags.Add(new TagItem("album", ""));
                frameTags.Add(new TagItem("title", ""));
                frameTags.Add(new TagItem("genre", ""));
                frameTags.Add(new TagItem("comment", ""));
                frameTags.Add(new TagItem("year", ""));

                // OGG = 32; ACM = 16; APE = 16

                //Create encoder.

                encinstance = GetEncCls();

                // Init takes the sample rate, bit depth and channel count from the converted first
                // source. Every later track must convert to the same format, and the identical
                // resample and channel steps in the loop produce it.
                bool bret = encinstance.Init(source.WaveFormat.SampleRate, (short)source.WaveFormat.BitsPerSample, (short)source.WaveFormat.Channels, DestinatioFile, frameTags);
                if (!bret)
                    throw new Exception("The encoder could not be initialized.");

                // "End" source to start new list of source.
                _bStop = false;
                // The flags are cleared only after the encoder is ready, so a Cancel or Pause
                // issued before this point is discarded.
                _bPause = false;

                
                // Call event handler, report progress worker done.
                WORKER_STATE = WORKER_STATE_START;
                // The percentage slot carries WORKER_STATE_START, which ProgressChanged turns into
                // ConvertStart.
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                // "End" source to start new list of source.
                source.Dispose();
                source = null;

                // Read input file by input source list

                foreach (var entry in SourceFiles)
                {
                    // OperationState is written per track and per chunk. ProgressChanged sets it
                    // to Ready on done, abort or error, and the wait at the end of this method
                    // depends on that.
                    OperationState = OperationState.Running;

                    TimeSpan length = TimeSpan.Zero;

                    // Create the codec and decoder streams for input if the input file is a CDA file:
                    

                    if (Path.GetExtension(entry.File) == ".cda")
                    {
                        // Entries ending in ".cda" always use the disc reader, whatever DecodeMode
                        // says. The test is a case-sensitive comparison, so ".CDA" goes to the
                        // other decoders.
                        source = new AudioReader.Core.AudioCDReader(entry.File);
                        Console.WriteLine(source.GetLength().TotalSeconds);
                        length = source.GetLength();
                    }
                    else if (DecodeMode == DecodeMode.FFMpeg)
                    {
                        source = new FfmpegDecoder(entry.File);
                        length = source.GetLength();
                    }
                    else
                    {
                        source = CodecFactory.Instance.GetCodec(entry.File);
                        length = source.GetLength();
                    }


                    // A To of zero means the end of the file. It is replaced by the decoded
                    // length, which is also added to total_secs so the percentage has a
                    // denominator. The new value is written back into the SourceFile object, so a
                    // later conversion of the same list sees the filled-in To.
                    if (entry.To == TimeSpan.Zero)
                    {
                        entry.To = length;

                        total_secs = total_secs + (long)entry.To.TotalSeconds;
                    }



                    // Repeats the conversion chain used for the encoder format, so this track's
                    // bytes match what Init was given.
                    source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource(Format != Format.OGG ? 16 : 32);

                    if (Channels == Channels.channels2)
                        source = source.ToStereo();
                    if (Channels == Channels.channels1)
                        source = source.ToMono();

                    // Create buffer to read from source and to write to codec.

                    byte[] buffer = new byte[source.WaveFormat.BytesPerSecond];

                    // Copy the raw sample data from the input source to the codec.

                    source.SetPosition(entry.From);

                    // The buffer above holds one second of converted audio; for example, 44100 Hz,
                    // 16-bit stereo gives 44100 * 2 * 2 = 176400 bytes. Reading starts at
                    // entry.From.
                    bLimitReached = false;

                    int read;

                    // The order of the loop condition matters. Read runs first, so after
                    // bLimitReached or _bStop is set, one more chunk is read and dropped. The
                    // chunk whose position reached To is still encoded, so a track can run up to
                    // one buffer past To. A Cancel is noticed at the next chunk.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0 && !_bStop && !bLimitReached)
                    {
                        // Pause holds the worker here in 50 ms sleeps, with the current chunk
                        // already read but not yet encoded; once Resume clears the flag, that
                        // chunk is encoded. Cancel alone does not end this wait.
                        while (_bPause)
                        {
                            OperationState = OperationState.Paused;
                            System.Threading.Thread.Sleep(50);
                        }

                        OperationState = OperationState.Running;

                        // The limit test runs only when To is set. Zero values were filled in
                        // above, so this covers every entry whose decoded length is above zero.
                        if (entry.To != TimeSpan.Zero)
                            if (source.GetPosition() >= entry.To)
                                bLimitReached = true;

                        // Only the bytes actually read are passed, so a short final chunk is not
                        // padded.
                        encinstance.Encode(buffer, read, ref trackcount);

                        // Percentage of the whole job: finished tracks plus the position in this
                        // track, over total_secs. With 300 total seconds, 120 already done and a
                        // position of 30 s, (120 + 30) * 100 / 300 = 50. The position counts from
                        // the file start rather than from From, and finished tracks count their
                        // full length, so the next line caps the value at 100.
                        PercentArgs.Number = (int)Math.Floor(((before_total_secs + (long)source.GetPosition().TotalSeconds) * 100) / ((double)total_secs));

                        PercentArgs.Number = PercentArgs.Number > 100 ? 100 : PercentArgs.Number;

                        // Track is the zero-based index of the current entry. It advances only
                        // after the entry's loop ends without a Cancel.
                        PercentArgs.Track = CurrentTrack;

                        // Call event handler, report progress worker done.
                        WORKER_STATE = WORKER_STATE_PROGRESS;
                        // One report per chunk, so progress events arrive about once per second of
                        // audio converted, not per second of wall time.
                        backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                    }

                    // Adds the full decoded length, not To minus From, so a trimmed track still
                    // advances the base by its whole duration.
                    before_total_secs = before_total_secs + (long)source.GetLength().TotalSeconds;

                    // Dispose the source for new input.

                    source.Dispose();
                    source = null;

                    // Breaking here skips the increment, so CurrentTrack still holds the track
                    // that was cut until the reset below.
                    if (_bStop)
                        break;

                    CurrentTrack++;
                }

                // Cleanup.

                encinstance.Close();
                // The encoder is closed before the final reports, both after a Cancel and on
                // completion.
                encinstance = null;

                // A completed run always ends with a report of 100 percent, even if rounding left
                // the last chunk's report below 100. A cancelled run keeps its last percentage.
                if (!_bStop)
                {
                    PercentArgs.Number = 100;
                    WORKER_STATE = WORKER_STATE_PROGRESS;
                    backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                }

                // Call event handler, report progress worker done or aborted.
                WORKER_STATE = _bStop ? WORKER_STATE_ABORTED : WORKER_STATE_DONE;
                // Whether the run counts as done or aborted depends on _bStop alone.
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                CurrentTrack = 0;

                // Waits until ProgressChanged has handled the done or aborted report and set
                // Ready. Only then does the worker return, so IsBusy stays true and a new
                // RunWorkerAsync is refused until those events have been raised.
                while (OperationState != OperationState.Ready)
                    System.Threading.Thread.Sleep(50);

                OperationState = OperationState.Ready;
            }
            catch (Exception ex)
            {
                // On failure the encoder and any open decoder are closed first. The message goes
                // into the shared MessageArgs, and the ERROR code makes ProgressChanged raise
                // ConvertError with it.
                encinstance?.Close();
                source?.Dispose();

                MessageArgs.String = ex.Message;
                MessageArgs.Number = ex.HResult;

                // Call event handler, error occurs.
                WORKER_STATE = WORKER_STATE_ERROR;
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                // Ready is set directly, so the error path does not wait for the handler.
                // CurrentTrack keeps its value on this path.
                OperationState = OperationState.Ready;
            }
        }

        /// <summary>
        /// Convert function for the AAC, MP2, MP3 and WMA coded files.
        /// </summary>
        private void ConvertAAC_MP2_MP3_WMA()
        {
            // Same decode-and-stream pipeline as ConvertACM_APE_OGG, but the output goes to a
            // MediaFoundationEncoder, which is written with Write and released with Dispose.
            CSCore.IWaveSource source = null;
            MediaFoundationEncoder encinstance = null;

            try
            {
                // Same progress bookkeeping as the other pipelines: the sum of To values now, with
                // real lengths added for entries whose To is zero.
                long total_secs = 0;
                long before_total_secs = 0;
                bool bLimitReached = false;

                // Get the total seconds of each track.
                foreach (var entry in SourceFiles)
                    total_secs = total_secs + (long)entry.To.TotalSeconds;

                // Test suitability for bitrate and samplerate.
                int bitrate;
                // A positive BitrateVal overrides the Bitrate enum. The chosen number is passed
                // unchanged to the encoder factory below.
                if (BitrateVal > 0)
                    bitrate = BitrateVal;
                else
                    bitrate = (int)Bitrate;

                int samplerate;
                if (SamplerateVal > 0)
                    samplerate = SamplerateVal;
                else
                    samplerate = (int)Samplerate;

                // Create the codec and decoder streams for input if the input file is a CDA file:

                if (Path.GetExtension(SourceFiles[0].File) == ".cda")
                    source = new AudioReader.Core.AudioCDReader(SourceFiles[0].File);
                else if (DecodeMode == DecodeMode.FFMpeg)
                    source = new FfmpegDecoder(SourceFiles[0].File);
                else
                    source = CodecFactory.Instance.GetCodec(SourceFiles[0].File);

                // ToWaveSource is called without a bit depth here, so the library's default
                // applies instead of the explicit 16 or 32 of the other pipeline.
                source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource();

                // channels2 forces stereo, channels1 forces mono, and other values keep the
                // decoder's channel count.
                if (Channels == Channels.channels2)
                    source = source.ToStereo();
                if (Channels == Channels.channels1)
                    source = source.ToMono();

                // Chooses the factory by Format. Any Format not matched, including Null, which
                // DoWork routes here, falls back to an MP3 encoder. The encoder is created for
                // DestinatioFile from the format of the converted first source.
                encinstance = Format == Format.AAC ? MediaFoundationEncoder.CreateAACEncoder(source.WaveFormat, DestinatioFile, bitrate) :
                                                     Format == Format.MP2 ? MP2Extended.CreateMP2Encoder(source.WaveFormat, DestinatioFile, bitrate) :
                                                     Format == Format.MP3 ? MediaFoundationEncoder.CreateMP3Encoder(source.WaveFormat, DestinatioFile, bitrate) :
                                                     Format == Format.WMA ? MediaFoundationEncoder.CreateWMAEncoder(source.WaveFormat, DestinatioFile, bitrate) : MediaFoundationEncoder.CreateMP3Encoder(source.WaveFormat, DestinatioFile, bitrate);

                // "End" source to start new list of source.
                _bStop = false;
                // As in the other pipelines, a Cancel or Pause issued before this point is
                // discarded.
                _bPause = false;

                // Call event handler, report progress worker done.
                WORKER_STATE = WORKER_STATE_START;
                // Raises ConvertStart through ProgressChanged.
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                // "End" source to start new list of source.
                source.Dispose();
                source = null;

                // Read input file by input source list

                foreach (var entry in SourceFiles)
                {
                    // Written per track and per chunk; ProgressChanged sets it back to Ready at
                    // the end.
                    OperationState = OperationState.Running;

                    TimeSpan length = TimeSpan.Zero;

                    // Create the codec and decoder streams for input if the input file is a CDA file:


                    if (Path.GetExtension(entry.File) == ".cda")
                    {
                        // The disc reader handles entries that end in exactly ".cda", whatever
                        // DecodeMode says.
                        source = new AudioReader.Core.AudioCDReader(entry.File);
                        Console.WriteLine(source.GetLength().TotalSeconds);
                        length = source.GetLength();
                    }
                    else if (DecodeMode == DecodeMode.FFMpeg)
                    {
                        source = new FfmpegDecoder(entry.File);
                        length = source.GetLength();
                    }
                    else
                    {
                        source = CodecFactory.Instance.GetCodec(entry.File);
                        length = source.GetLength();
                    }


                    // A zero To becomes the decoded length and is added to total_secs, as in
                    // ConvertACM_APE_OGG.
                    if (entry.To == TimeSpan.Zero)
                    {
                        entry.To = length;

                        total_secs = total_secs + (long)entry.To.TotalSeconds;
                    }



                    // Must match the chain at the top so the bytes written match the format the
                    // encoder was created with.
                    source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource();

                    if (Channels == Channels.channels2)
                        source = source.ToStereo();
                    if (Channels == Channels.channels1)
                        source = source.ToMono();

                    // Create buffer to read from source and to write to codec.

                    byte[] buffer = new byte[source.WaveFormat.BytesPerSecond];

                    // Copy the raw sample data from the input source to the codec.

                    source.SetPosition(entry.From);

                    // The buffer holds one second of converted audio, and reading starts at
                    // entry.From.
                    bLimitReached = false;

                    int read;

                    // Same read, limit and stop rules as the other pipeline: one extra chunk is
                    // read and dropped when the loop ends, and the chunk that reaches To is still
                    // written.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0 && !_bStop && !bLimitReached)
                    {
                        // The worker is held between chunks in 50 ms steps until Resume clears the
                        // flag.
                        while (_bPause)
                        {
                            OperationState = OperationState.Paused;
                            System.Threading.Thread.Sleep(50);
                        }

                        OperationState = OperationState.Running;

                        if (entry.To != TimeSpan.Zero)
                            if (source.GetPosition() >= entry.To)
                                bLimitReached = true;

                        // Write takes an offset and a count, so only the bytes read are written.
                        encinstance.Write(buffer, 0, read);

                        // Same job-wide percentage formula as the other pipelines, capped to 100
                        // on the next line.
                        PercentArgs.Number = (int)Math.Floor(((before_total_secs + (long)source.GetPosition().TotalSeconds) * 100) / ((double)total_secs));

                        PercentArgs.Number = PercentArgs.Number > 100 ? 100 : PercentArgs.Number;

                        PercentArgs.Track = CurrentTrack;

                        // Call event handler, report progress worker done.
                        WORKER_STATE = WORKER_STATE_PROGRESS;
                        backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                    }

                    // Adds the full decoded length to the progress base.
                    before_total_secs = before_total_secs + (long)source.GetLength().TotalSeconds;

                    // Dispose the source for new input.

                    source.Dispose();
                    source = null;

                    // Stops reading further entries once Cancel is seen.
                    if (_bStop)
                        break;

                    CurrentTrack++;
                }

                // Cleanup.

                encinstance.Dispose();
                // The encoder is disposed before the final reports, both after a Cancel and on
                // completion.
                encinstance = null;

                // A completed run ends with a 100 percent report.
                if (!_bStop)
                {
                    PercentArgs.Number = 100;
                    WORKER_STATE = WORKER_STATE_PROGRESS;
                    backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                }

                // Call event handler, report progress worker done or aborted.
                WORKER_STATE = _bStop ? WORKER_STATE_ABORTED : WORKER_STATE_DONE;
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                CurrentTrack = 0;

                // Same handshake: waits for ProgressChanged to set Ready after the done or aborted
                // report.
                while (OperationState != OperationState.Ready)
                    System.Threading.Thread.Sleep(50);

                OperationState = OperationState.Ready;
            }
            catch (Exception ex)
            {
                encinstance?.Dispose();
                source?.Dispose();

                MessageArgs.String = ex.Message;
                MessageArgs.Number = ex.HResult;

                // Call event handler, error occurs.
                WORKER_STATE = WORKER_STATE_ERROR;
                // Reports the error code, and the ProgressChanged handler raises ConvertError with
                // the MessageArgs filled just above.
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                OperationState = OperationState.Ready;
            }
        }

        /// <summary>
        /// Convert function for the WAV coded files.
        /// </summary>
        private void ConvertWAV()
        {
            // WAV pipeline. A WaveWriter receives the converted PCM directly, so Bits sets the
            // sample depth of the output file.
            CSCore.IWaveSource source = null;
            WaveWriter encinstance = null;

            try
            {
                long total_secs = 0;
                long before_total_secs = 0;
                bool bLimitReached = false;

                // Get the total seconds of each track.
                foreach (var entry in SourceFiles)
                    total_secs = total_secs + (long)entry.To.TotalSeconds;

                // Test suitability for bitrate and samplerate.

                int samplerate;
                if (SamplerateVal > 0)
                    samplerate = SamplerateVal;
                else
                    samplerate = (int)Samplerate;

                // The Bits enum value, cast to a number, is the bit depth that ToWaveSource
                // applies before writing.
                int bits = (int)Bits;

                // Create the codec and decoder streams for input if the input file is a CDA file:

                if (Path.GetExtension(SourceFiles[0].File) == ".cda")
                    source = new AudioReader.Core.AudioCDReader(SourceFiles[0].File);
                else if (DecodeMode == DecodeMode.FFMpeg)
                    source = new FfmpegDecoder(SourceFiles[0].File);
                else
                    source = CodecFactory.Instance.GetCodec(SourceFiles[0].File);

                // This format is also the one the WaveWriter is created with. Later tracks must
                // convert to the same format, which the repeated chain in the loop produces.
                source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource(bits);

                if (Channels == Channels.channels2)
                    source = source.ToStereo();
                if (Channels == Channels.channels1)
                    source = source.ToMono();

                // The writer is created from the first source's format before any track is read.
                encinstance = new WaveWriter(DestinatioFile, source.WaveFormat);

                // "End" source to start new list of source.
                _bStop = false;
                _bPause = false;


                // Call event handler, report progress worker done.
                WORKER_STATE = WORKER_STATE_START;
                // Raises ConvertStart through ProgressChanged.
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                // "End" source to start new list of source.
                source.Dispose();
                source = null;

                // Read input file by input source list

                foreach (var entry in SourceFiles)
                {
                    // Written per track and per chunk; ProgressChanged sets it back to Ready at
                    // the end.
                    OperationState = OperationState.Running;

                    TimeSpan length = TimeSpan.Zero;

                    // Create the codec and decoder streams for input if the input file is a CDA file:


                    if (Path.GetExtension(entry.File) == ".cda")
                    {
                        // The disc reader handles entries that end in exactly ".cda", whatever
                        // DecodeMode says.
                        source = new AudioReader.Core.AudioCDReader(entry.File);
                        Console.WriteLine(source.GetLength().TotalSeconds);
                        length = source.GetLength();
                    }
                    else if (DecodeMode == DecodeMode.FFMpeg)
                    {
                        source = new FfmpegDecoder(entry.File);
                        length = source.GetLength();
                    }
                    else
                    {
                        source = CodecFactory.Instance.GetCodec(entry.File);
                        length = source.GetLength();
                    }


                    // A zero To becomes the decoded length and is added to total_secs, as in the
                    // other pipelines.
                    if (entry.To == TimeSpan.Zero)
                    {
                        entry.To = length;

                        total_secs = total_secs + (long)entry.To.TotalSeconds;
                    }



                    // Repeats the top chain with the same bits, so the written bytes match the
                    // writer's format.
                    source = source.ChangeSampleRate(samplerate).ToSampleSource().ToWaveSource(bits);
                   
                    if (Channels == Channels.channels2)
                        source = source.ToStereo();
                    if (Channels == Channels.channels1)
                        source = source.ToMono();

                    // Create buffer to read from source and to write to codec.

                    byte[] buffer = new byte[source.WaveFormat.BytesPerSecond];

                    // Copy the raw sample data from the input source to the codec.

                    source.SetPosition(entry.From);

                    bLimitReached = false;

                    int read;

                    // Reads one-second chunks until end of file, Cancel or the To limit, under the
                    // same rules as the other pipelines.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0 && !_bStop && !bLimitReached)
                    {
                        // Paused between chunks in 50 ms steps until Resume.
                        while (_bPause)
                        {
                            OperationState = OperationState.Paused;
                            System.Threading.Thread.Sleep(50);
                        }

                        OperationState = OperationState.Running;

                        if (entry.To != TimeSpan.Zero)
                            if (source.GetPosition() >= entry.To)
                                bLimitReached = true;

                        // Writes the raw PCM bytes; only the read count is written.
                        encinstance.Write(buffer, 0, read);

                        PercentArgs.Number = (int)Math.Floor(((before_total_secs + (long)source.GetPosition().TotalSeconds) * 100) / ((double)total_secs));

                        PercentArgs.Number = PercentArgs.Number > 100 ? 100 : PercentArgs.Number;

                        PercentArgs.Track = CurrentTrack;

                        // Call event handler, report progress worker done.
                        WORKER_STATE = WORKER_STATE_PROGRESS;
                        backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                    }

                    // Adds the full track length to the progress base.
                    before_total_secs = before_total_secs + (long)source.GetLength().TotalSeconds;

                    // Dispose the source for new input.

                    source.Dispose();
                    source = null;

                    if (_bStop)
                        break;

                    CurrentTrack++;
                }

                // Cleanup.

                encinstance.Dispose();
                // The writer is disposed before the final reports, both after a Cancel and on
                // completion.
                encinstance = null;

                if (!_bStop)
                {
                    PercentArgs.Number = 100;
                    WORKER_STATE = WORKER_STATE_PROGRESS;
                    backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());
                }

                // Call event handler, report progress worker done or aborted.
                WORKER_STATE = _bStop ? WORKER_STATE_ABORTED : WORKER_STATE_DONE;
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                CurrentTrack = 0;

                // Waits for ProgressChanged to set Ready after the final report.
                while (OperationState != OperationState.Ready)
                    System.Threading.Thread.Sleep(50);

                OperationState = OperationState.Ready;
            }
            catch (Exception ex)
            {
                // The failure path mirrors the other pipelines: close, fill MessageArgs, report
                // ERROR and set Ready.
                encinstance?.Dispose();
                source?.Dispose();

                MessageArgs.String = ex.Message;
                MessageArgs.Number = ex.HResult;

                // Call event handler, error occurs.
                WORKER_STATE = WORKER_STATE_ERROR;
                backgroundWorker.ReportProgress(WORKER_STATE, PercentArgs.Copy());

                OperationState = OperationState.Ready;
            }
        }
        #endregion

        #region "Event handles for worker"
        /// <summary>
        /// BackgroundWorker DoWork event handle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Entry point on the worker thread. The Format check picks the pipeline: WAV first,
            // then ACM, APE or OGG, and everything else, including Null, goes to the AAC, MP2, MP3
            // and WMA method.
            try
            {
                // Set before dispatch; each pipeline later waits for ProgressChanged to switch it
                // back to Ready.
                OperationState = OperationState.Running;

                CurrentTrack = 0;

                // Convert all files into the selected media file.
                if (Format == Format.WAV)
                    ConvertWAV();
                else if (Format == Format.ACM || Format == Format.APE || Format == Format.OGG)
                    ConvertACM_APE_OGG();
                else
                    ConvertAAC_MP2_MP3_WMA();
            }
            catch (Exception ex)
            {
                // The pipelines catch their own exceptions, so this mainly covers the dispatch
                // itself. RaiseError then raises ConvertError directly on the worker thread, not
                // through ProgressChanged.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// BackgroundWorker ProgressChanged event handle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Translates the state code in ProgressPercentage into public events. The actual
            // percentage travels in the PercentArgs passed as UserState.
            try
            {
                // UserState is always the PercentArgs sent by the pipeline, but only the PROGRESS
                // case forwards it.
                PercentArgs progress = (PercentArgs)e.UserState;

                switch (e.ProgressPercentage)
                {
                    case WORKER_STATE_START:
                        ConvertStart?.Invoke(this, new EventArgs());
                        break;
                    case WORKER_STATE_PROGRESS:
                        // Handlers receive the object sent with that report: Number holds 0–100
                        // and Track holds the zero-based track index.
                        ConvertProgress?.Invoke(this, progress);
                        break;
                    case WORKER_STATE_DONE:
                        // ConvertDone fires only while the state is not yet Ready. The worker is
                        // still waiting in Running at this point, so a normal finish raises it
                        // once. Setting Ready then releases the worker's wait loop.
                        if(OperationState != OperationState.Ready)
                            ConvertDone?.Invoke(this, new EventArgs());
                        OperationState = OperationState.Ready;
                        break;
                    case WORKER_STATE_ABORTED:
                        // ConvertAborted carries no sender or arguments. Setting Ready releases
                        // the worker's wait loop.
                        ConvertAborted?.Invoke();
                        OperationState = OperationState.Ready;
                        break;
                    case WORKER_STATE_ERROR:
                        // Passes the shared MessageArgs filled by the failing pipeline, not the
                        // UserState.
                        ConvertError?.Invoke(this, MessageArgs);
                        // Requests cancellation of the worker, which needs the cancellation
                        // support enabled in the constructor.
                        backgroundWorker.CancelAsync();
                        OperationState = OperationState.Ready;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// BackgroundWorker RunWorkerCompleted event handle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }
        #endregion


        #region "Public methods"

        /// <summary>
        /// Tests the wrapping of the source file to select Codec or FFMpeg decoder.
        /// </summary>
        /// <param name="SourceFile">String with path and filename of the source file.</param>
        /// <returns>TRUE if test is ok. FALSE if not.</returns>
        public bool Supported(string SourceFile)
        {
            // Returns true when a decoder for the file can be built under the current DecodeMode;
            // the decoder is disposed at once. Any exception, such as an unreadable or absent
            // file, goes through RaiseError, which raises ConvertError and resets CurrentTrack,
            // and yields false. CDA files get no special handling here, unlike in Open and the
            // conversion methods.
            try
            {
                if (DecodeMode == DecodeMode.LocalCodecs)
                {
                    using (var source = CodecFactory.Instance.GetCodec(SourceFile))
                    {
                        return true;
                    }
                }
                else
                {
                    using (var source = new CSCore.Ffmpeg.FfmpegDecoder(SourceFile))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return false;
            }
        }

        /// <summary>
        /// Tests the seeking of the source file to select Codec or FFMpeg decoder.
        /// </summary>
        /// <param name="SourceFile">String with path and filename of the source file.</param>
        /// <returns>TRUE if test is ok. FALSE if not.</returns>
        public bool Seekable(string SourceFile)
        {
            // Same probe as Supported, but returns the decoder's CanSeek. The conversion loops
            // call SetPosition with entry.From, so this tells whether a start offset can be
            // applied. A file that cannot be decoded yields false, just like one that decodes but
            // cannot seek.
            try
            {
                if (DecodeMode == DecodeMode.LocalCodecs)
                {
                    using (var source = CodecFactory.Instance.GetCodec(SourceFile))
                    {
                        return source.CanSeek;
                    }
                }
                else
                {
                    using (var source = new FfmpegDecoder(SourceFile))
                    {
                        return source.CanSeek;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return false;
            }
        }

        /// <summary>
        /// Method to cancel the conversion.
        /// </summary>
        public void Cancel()
        {
            try
            {
                // Only sets a flag. The running pipeline sees it at its next chunk and then
                // reports an abort. The flag stays set until the next conversion clears it at its
                // start.
                _bStop = true;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Method to pause the conversion.
        /// </summary>
        public void Pause()
        {
            try
            {
                // The running pipeline holds at its next chunk and shows Paused. A Pause issued
                // before a conversion starts is cleared when the encoder is ready.
                _bPause = true;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Method to resume the conversion.
        /// </summary>
        public void Resume()
        {
            try
            {
                // Lets the paused loop continue with the chunk it was holding.
                _bPause = false;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Get a list of all decoding modes.
        /// </summary>
        /// <returns>Returns a list of decoding modes as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetDecoderModes()
        {
            // Lists the Description attribute text of every DecodeMode member in the order
            // Enum.GetValues returns them. A member without a Description adds null.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try
            {
                foreach (var entry in Enum.GetValues(typeof(DecodeMode)))
                    list.Add(GetEnumValue((Enum)entry));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Get a list of all channels.
        /// </summary>
        /// <returns>Returns a list of chanels as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetChannels()
        {
            // Same pattern for Channels: one entry per member, and null where there is no
            // Description.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try
            {
                foreach (var entry in Enum.GetValues(typeof(Channels)))
                    list.Add(GetEnumValue((Enum)entry));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Get a list of all bit depths.
        /// </summary>
        /// <returns>Returns a list of bits per sample as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetBits()
        {
            // Same pattern for Bits.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try
            {
                foreach (var entry in Enum.GetValues(typeof(Bits)))
                    list.Add(GetEnumValue((Enum)entry));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Get a list of all samplerates.
        /// </summary>
        /// <returns>Returns a list of samplerates as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetSamplerates()
        {
            // Same pattern for Samplerate.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try
            {
                foreach (var entry in Enum.GetValues(typeof(Samplerate)))
                    list.Add(GetEnumValue((Enum)entry));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Get a list of all formats.
        /// </summary>
        /// <returns>Returns a list of formats as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetFormats()
        {
            // Same pattern for Format, except that the Null member is skipped, so the list offers
            // only the formats DoWork can route by name.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try {
                foreach (var entry in Enum.GetValues(typeof(Format)))
                    if (((Format)entry) != Format.Null)
                        list.Add(GetEnumValue((Enum)entry));

            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Get a list of all bitrates.
        /// </summary>
        /// <returns>Returns a list of bitrates as strings.</returns>
        public System.Collections.ObjectModel.ObservableCollection<string> GetBitrates()
        {
            // Same pattern for Bitrate.
            System.Collections.ObjectModel.ObservableCollection<string> list = new System.Collections.ObjectModel.ObservableCollection<string>();

            try
            {
                foreach (var entry in Enum.GetValues(typeof(Bitrate)))
                    list.Add(GetEnumValue((Enum)entry));
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return list;
            }

            return list;
        }

        /// <summary>
        /// Open the file and present the properties of the source file.
        /// </summary>
        /// <param name="SourceFile">String with path and filename of the source file.</param>
        /// <returns>TRUE if test is ok. FALSE if not.</returns>
        public bool Open(string SourceFile)
        {
            // Probes one file: fills FileProperties.Length and WaveFormat, disposes the decoder,
            // then loads the tags. It returns false only if decoding fails, because the result of
            // OpenID3Tags is not used.
            try
            {
                TimeSpan length = TimeSpan.Zero;

                // Create the codec and decoder streams for input if the input file is a CDA file:
                CSCore.IWaveSource source;

                // CDA detection uses the exact lowercase extension, as the conversion methods do.
                if (Path.GetExtension(SourceFile) == ".cda")
                {
                    source = new AudioReader.Core.AudioCDReader(SourceFile);
                    Console.WriteLine(source.GetLength().TotalSeconds);
                    length = source.GetLength();
                }
                else if (DecodeMode == DecodeMode.FFMpeg)
                {
                    source = new FfmpegDecoder(SourceFile);
                    length = source.GetLength();
                }
                else
                {
                    source = CodecFactory.Instance.GetCodec(SourceFile);
                    length = source.GetLength();
                }

                FileProperties.Length = length;

                // For CDA the reported format is a fixed 44100 Hz, 16-bit stereo PCM description
                // rather than the reader's WaveFormat; for example, BytesPerSecond comes out as
                // 44100 * 2 * 2 = 176400.
                if (Path.GetExtension(SourceFile) == ".cda")
                {
                    var waveformat = new CSCore.WaveFormat(44100, 16, 2, AudioEncoding.Pcm, 0);
                    FileProperties.WaveFormat.Format = waveformat.WaveFormatTag.ToString();
                    FileProperties.WaveFormat.BitsPerSample = waveformat.BitsPerSample;
                    FileProperties.WaveFormat.BlockAlign = waveformat.BlockAlign;
                    FileProperties.WaveFormat.BytesPerBlock = waveformat.BytesPerBlock;
                    FileProperties.WaveFormat.BytesPerSample = waveformat.BytesPerSample;
                    FileProperties.WaveFormat.BytesPerSecond = waveformat.BytesPerSecond;
                    FileProperties.WaveFormat.Channels = waveformat.Channels;
                    FileProperties.WaveFormat.ExtraSize = waveformat.ExtraSize;
                    FileProperties.WaveFormat.SampleRate = waveformat.SampleRate;
                }
                else
                {
                    FileProperties.WaveFormat.Format = source.WaveFormat.WaveFormatTag.ToString();
                    FileProperties.WaveFormat.BitsPerSample = source.WaveFormat.BitsPerSample;
                    FileProperties.WaveFormat.BlockAlign = source.WaveFormat.BlockAlign;
                    FileProperties.WaveFormat.BytesPerBlock = source.WaveFormat.BytesPerBlock;
                    FileProperties.WaveFormat.BytesPerSample = source.WaveFormat.BytesPerSample;
                    FileProperties.WaveFormat.BytesPerSecond = source.WaveFormat.BytesPerSecond;
                    FileProperties.WaveFormat.Channels = source.WaveFormat.Channels;
                    FileProperties.WaveFormat.ExtraSize = source.WaveFormat.ExtraSize;
                    FileProperties.WaveFormat.SampleRate = source.WaveFormat.SampleRate;
                }

                // The decoder is released before tag reading, which opens the file again through
                // TagLib.
                source.Dispose();
                source = null;

                OpenID3Tags(SourceFile);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trigger the background worker to convert the source files.
        /// </summary>
        public void Convert()
        {
            try
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is busy, and
                // that case is reported through ConvertError instead of reaching the caller. The
                // pipeline reads the settings and SourceFiles from the worker thread for the whole
                // run, until ConvertDone, ConvertAborted or ConvertError.
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Obsolete: Clear all ID3 Tags
        /// </summary>
        /// <param name="DestFile">String with destination path and filename.</param>
        public void ClearAllTags(string DestFile)
        {
            // Removes every tag type that TagLib handles from the file and saves it in place.
            // Unlike most public methods here, exceptions reach the caller.
            var tagLibrary = TagLib.File.Create(DestFile);
            tagLibrary.RemoveTags(TagLib.TagTypes.AllTags);
            tagLibrary.Save();
        }

        /// <summary>
        /// Obsolete: Clear all ID3 Tags
        /// </summary>
        /// <param name="DestFile">String with destination path and filename.</param>
        public void ClearTag(string DestFile, CSID3Tags.Core.TagTypes TagType)
        {
            // Casts the CSID3Tags enum straight to TagLib.TagTypes, so the two enums must share
            // numeric values for the chosen tag to be removed.
            var tagLibrary = TagLib.File.Create(DestFile);
            tagLibrary.RemoveTags((TagLib.TagTypes)TagType);
            tagLibrary.Save();
        }

        /// <summary>
        /// Opens the ID3 Tags of the source file.
        /// </summary>
        /// <param name="multimedia_file"></param>
        private bool OpenID3Tags(string multimedia_file)
        {
            TagLib.File tagFile;

            try
            {
                // The lists are cleared first so a new file does not add to the previous file's
                // entries, while single values are overwritten below. If reading fails partway,
                // properties already set keep the new file's values.
                TagImages.Clear();
                TagComposers.Clear();
                TagArtists.Clear();
                TagPerformers.Clear();
                TagGenres.Clear();
                FileNameID3Tags = multimedia_file;
                tagFile = TagLib.File.Create(multimedia_file);
                TagTitle = tagFile.Tag.Title;
                TagAlbum = tagFile.Tag.Album;
                // TagLib stores the year as a number, so a file without a year yields "0" here.
                TagYear = tagFile.Tag.Year.ToString();
                TagComment = tagFile.Tag.Comment;
                TagCopyright = tagFile.Tag.Copyright;
                TagLyrics = tagFile.Tag.Lyrics;
                TagTrack = tagFile.Tag.Track;

                // Each array entry is copied in order into the matching list; empty arrays add
                // nothing.
                if (tagFile.Tag.Composers.Count() > 0)
                {
                    for (int i = 0; i < tagFile.Tag.Composers.Count(); i++)
                        TagComposers.Add(tagFile.Tag.Composers[i].ToString());
                }

                if (tagFile.Tag.Artists.Count() > 0)
                {
                    for (int i = 0; i < tagFile.Tag.Artists.Count(); i++)
                        TagArtists.Add(tagFile.Tag.Artists[i].ToString());
                }

                if (tagFile.Tag.Performers.Count() > 0)
                {
                    for (int i = 0; i < tagFile.Tag.Performers.Count(); i++)
                        TagPerformers.Add(tagFile.Tag.Performers[i].ToString());
                }

                if (tagFile.Tag.Genres.Count() > 0)
                {
                    for (int i = 0; i < tagFile.Tag.Genres.Count(); i++)
                        TagGenres.Add(tagFile.Tag.Genres[i].ToString());
                }

                if (tagFile.Tag.Pictures.Count() > 0)
                {
                    for (int i = 0; i < tagFile.Tag.Pictures.Count(); i++)
                    {
                        // Each picture is decoded into an image from its raw bytes. Bytes that do
                        // not form a readable image throw, which ends tag reading with false. The
                        // MemoryStream stays open, which GDI+ needs for the whole lifetime of an
                        // image created from a stream.
                        byte[] image_buffer = tagFile.Tag.Pictures[i].Data.Data;
                        TagImages.Add(new ImageTag(Image.FromStream(new MemoryStream(image_buffer)), tagFile.Tag.Pictures[i].MimeType, tagFile.Tag.Pictures[i].Description, tagFile.Tag.Pictures[i].Type));
                    }
                }

                // The rating comes from the popularimeter frame whose user matches RatingUser.
                // With create set to true, an absent frame is added to the in-memory tag, so a
                // file without one reports 0. TagRating receives a byte value from 0 to 255.
                TagLib.Tag tag = tagFile.GetTag(TagLib.TagTypes.Id3v2);
                PopularimeterFrame frame = PopularimeterFrame.Get((TagLib.Id3v2.Tag)tag, RatingUser, true);
                TagRating = frame.Rating;
            }
            catch (Exception ex)
            {
                // Failures are only logged and returned as false; they do not raise ConvertError.
                Console.WriteLine(ex.Message);
                return false;
            }

            tagFile.Dispose();
            tagFile = null;

            return true;
        }

        /// <summary>
        /// Set the ID3Tags to the destination file.
        /// </summary>
        public void SetID3Tags(string DestFile)
        {
            // Writes the Tag* properties into DestFile. TagLib.File.Create picks the tag handler
            // by file type, and exceptions from it reach the caller.
            TagLib.File tagFile = TagLib.File.Create(DestFile);
            tagFile.Tag.Title = TagTitle;
            tagFile.Tag.Album = TagAlbum;
            tagFile.Tag.Comment = TagComment;
            tagFile.Tag.Copyright = TagCopyright;
            tagFile.Tag.Lyrics = TagLyrics;
            tagFile.Tag.Track = TagTrack;
            // Each list replaces whatever the file held, so an empty list clears that field.
            tagFile.Tag.Performers = TagPerformers.ToArray();
            tagFile.Tag.Artists = TagArtists.ToArray();
            tagFile.Tag.Genres = TagGenres.ToArray();
            tagFile.Tag.Composers = TagComposers.ToArray();

            try
            {
                // TagYear must parse as an int. Null, empty or non-numeric text leaves the file's
                // year unchanged, because the exception is swallowed.
                tagFile.Tag.Year = (uint)int.Parse(TagYear);
            }catch { }

            // One Picture per ImageTag, in list order.
            Picture[] pictures = new Picture[TagImages.Count()];
            int img = 0;
            foreach (var image in TagImages)
            {
                var picture = new TagLib.Picture();
                var format = System.Drawing.Imaging.ImageFormat.Jpeg;

                // Images are re-encoded: PNG when the stored MIME type is "image/png", JPEG for
                // every other type, while the MIME string itself is copied unchanged.
                if (image.Mine_Type == "image/png")
                    format = System.Drawing.Imaging.ImageFormat.Png;

                picture.Type = image.Type;
                picture.Description = image.Description;
                picture.MimeType = image.Mine_Type;
                MemoryStream stm = new MemoryStream();
                image.Image.Save(stm, format);
                stm.Position = 0;
                // The stream is rewound first so that FromStream reads the whole encoded image.
                picture.Data = TagLib.ByteVector.FromStream(stm);
                pictures[img] = picture;
                stm.Close();
                picture = null;
                img++;
            }

            try
            {
                tagFile.Tag.Pictures = pictures.ToArray();

                // These static TagLib settings force ID3v2.3 for every Id3v2 tag this process
                // saves from now on, not only for this file.
                TagLib.Id3v2.Tag.DefaultVersion = 3;
                TagLib.Id3v2.Tag.ForceDefaultVersion = true;
                TagLib.Tag tag = tagFile.GetTag(TagLib.TagTypes.Id3v2);
                // Gets or creates the popularimeter frame for RatingUser and stores TagRating cast
                // to a byte; values from 0 to 255 fit. Any failure with the pictures or the rating
                // is only logged, and Save below still runs for the other fields.
                var frame = TagLib.Id3v2.PopularimeterFrame.Get((TagLib.Id3v2.Tag)tag, RatingUser, true);
                frame.Rating = (byte)TagRating;
            }
            catch(Exception ex) { Console.WriteLine(ex.Message); }

            // Saving rewrites DestFile in place.
            tagFile.Save();
        }

        /// <summary>
        /// Loads an image file, adds it to TagImages with its MIME type, a description and a
        /// picture type, and returns the loaded Image. Image.FromFile keeps the source file locked
        /// while the image exists.
        /// </summary>
        public System.Drawing.Image AddImageFromFile(string image_file, string comment = "torsavan.example", ImageType image_type = ImageType.FrontCover)
        {
            System.Drawing.Image NewImage = System.Drawing.Image.FromFile(image_file);
            // The MIME type found here is what SetID3Tags later checks to choose PNG or JPEG
            // encoding.
            string mimeType = CSID3Tags.Core.Core.GetMineType(NewImage);
            ImageTag image_tag = new ImageTag(NewImage, mimeType, comment, image_type);
            TagImages.Add(image_tag);
            return NewImage;
        }

        /// <summary>
        /// Generates a stream with a string.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static Stream GenerateStreamFromString(string s)
        {
            // Writes the string through a StreamWriter, which encodes UTF-8 by default, flushes so
            // the bytes reach the MemoryStream, and rewinds to position 0 for the reader. The
            // writer is not disposed, because that would also close the returned stream.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Presents a object to a xml string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="objectToWrite"></param>
        /// <param name="append"></param>
        private static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            // Serializes objectToWrite as XML to filePath, overwriting the file unless append is
            // true. The writer is closed in finally even when serialization throws, and the
            // exception then propagates.
            TextWriter writer = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                writer = new StreamWriter(filePath, append);
                serializer.Serialize(writer, objectToWrite);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Get the FFMpeg formats from formats xml.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetFFMpegFormats<T>() where T : new()
        {
            // Deserializes the embedded Formats XML resource into T. T must match the root of that
            // XML, otherwise XmlSerializer throws InvalidOperationException.
            Stream stream = GenerateStreamFromString(Properties.Resources.Formats);
            var serializer = new XmlSerializer(typeof(T));
            TextReader reader = null;
            try
            {
                reader = new StreamReader(stream);
                return (T)serializer.Deserialize(reader);
            }
            catch(Exception ex)
            {
                // After ConvertError is raised, deserialization runs once more on the same reader,
                // and its result or its exception is what the caller gets.
                RaiseError(ex);
                return (T)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Converts a enum string to a description.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetEnumValue(Enum value)
        {
            // Looks up the enum member by name and returns its Description attribute text. It
            // returns null when the value has no named member, such as an undefined number, or
            // when the member has no attribute.
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            if (member == null)
            {
                return null;
            }

            var attribute = member.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();

            return attribute != null ? attribute.Description : null;
        }

        /// <summary>
        /// Converts a string to a enum value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        public T GetEnumValue<T>(string str) where T : struct, IConvertible
        {
            // Throws for a non-enum T that the struct and IConvertible constraints still allow,
            // such as int.
            if (!typeof(T).IsEnum)
                throw new Exception("T must be an Enumeration type.");

            // The default is the first element of Enum.GetValues, which is the member with the
            // lowest value. Null, empty or unmatched text returns it.
            var val = ((T[])Enum.GetValues(typeof(T)))[0];
            if (!string.IsNullOrEmpty(str))
            {
                foreach (T enumValue in Enum.GetValues(typeof(T)))
                {
                    // Matches member names case-insensitively through ToUpper, so "mp3" finds
                    // Format.MP3. Description texts are not matched.
                    if (enumValue.ToString().ToUpper().Equals(str.ToUpper()))
                    {
                        val = enumValue;
                        break;
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Gets the supported codecs from ACM library.
        /// </summary>
        /// <param name="ACMFormat"></param>
        /// <param name="FormatTag"></param>
        /// <param name="SamplesPerSec"></param>
        /// <param name="Channels"></param>
        /// <param name="BitsPerSample"></param>
        /// <returns></returns>
        public List<string> GetACMTags(ACM_FORMAT ACMFormat = ACM_FORMAT.ACM_FORMATENUMF_CONVERT, int FormatTag = 1, int SamplesPerSec = 44100, short Channels = 2, short BitsPerSample = 16)
        {
            // Stores the query in static cACM fields and runs the enumeration, which fills the
            // static cACM.acmTags table that GetACMFormats and GetEncCls later read. The table is
            // shared by every AudioConvert instance, and the tag names come back as its keys.
            cACM.ACMFormat = (cACM.ACM_FORMATENUMF)ACMFormat;
            cACM.g_wFormatTag = FormatTag;
            cACM.g_nSamplesPerSec = SamplesPerSec;
            cACM.g_nChannels = Channels;
            cACM.g_wBitsPerSample = BitsPerSample;
            Core.cACM.ACMEnumCodecs();

            List<string> list = new List<string>();

            foreach (KeyValuePair<string, List<string>> entry in cACM.acmTags)
                list.Add(entry.Key);

            return list;
        }

        /// <summary>
        /// Get the formats from selected codec.
        /// </summary>
        /// <param name="ACMTag"></param>
        /// <returns></returns>
        public List<string> GetACMFormats(string ACMTag)
        {
            // Returns the format strings stored under the given tag name. An unknown tag, or no
            // enumeration yet, yields an empty list.
            List<string> buffer = new List<string>();

            foreach (KeyValuePair<string, List<string>> entry in cACM.acmTags)
            {
                if(entry.Key == ACMTag)
                {
                    foreach (var str in entry.Value)
                        buffer.Add(str);
                }
            }

            return buffer;
        }

        #endregion
    }
}
