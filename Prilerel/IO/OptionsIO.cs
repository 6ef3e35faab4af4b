/*
 * Keeps the user's settings, which BaseIO reads and writes as XML under the name "Options". It
 * also copies the sound and music flags into AudioManager. InitializeOptions must run before
 * Options is read. It creates the instance, loads saved values over the constructor defaults, and
 * applies the audio flags only if loading succeeds. SaveOptions is registered as SaveAction and
 * applies the same flags again.
 */
using System;
using Prilerel.Audio;
using System.Xml.Serialization;

namespace Prilerel.IO
{
    [XmlRoot]
    public class OptionsIO : BaseIO
    {
        [XmlElement]
        public bool InvertY;

        [XmlElement]
        public bool PlayMusic;

        [XmlElement]
        public bool PlaySounds;

        [XmlElement]
        public int Sensitivity;

        [XmlElement]
        public int Brightness;

        [XmlElement]
        public int Code;

        [XmlElement]
        public int SessionType;

        [XmlElement]
        public bool VibrateController;

        /// <summary>
        /// The generic parameter lets a subclass be the stored instance. If Load fails, the
        /// defaults stay and AudioManager is left unchanged.
        /// </summary>
        public static void InitializeOptions<T>() where T : OptionsIO, new()
        {
            Options = new T();

            if (Options.Load())
            {
                AudioManager.SoundEnabled = Options.PlaySounds;
                AudioManager.MusicEnabled = Options.PlayMusic;
            }
        }

        [XmlIgnore]
        public static OptionsIO Options { get; private set; }

        public OptionsIO()
        {
            IgnoreCompression = true;
            InvertY = false;
            PlayMusic = PlaySounds = true;
            Brightness = Sensitivity = 50;
            VibrateController = true;
            SaveAction = new Action(SaveOptions);
        }

        private void SaveOptions()
        {
            AudioManager.SoundEnabled = PlaySounds;
            AudioManager.MusicEnabled = PlayMusic;
        }

        protected override string Filename
        {
            get
            {
                return "Options";
            }
        }

        /// <summary>
        /// Copies each field from the separately deserialized object into this one. Input that is
        /// not an OptionsIO leaves the current values in place.
        /// </summary>
        protected override void Deserialize(object deserialized)
        {
            OptionsIO deserializedObject = deserialized as OptionsIO;

            if (deserializedObject != null)
            {
                InvertY = deserializedObject.InvertY;
                PlayMusic = deserializedObject.PlayMusic;
                PlaySounds = deserializedObject.PlaySounds;
                Sensitivity = deserializedObject.Sensitivity;
                Brightness = deserializedObject.Brightness;
                Code = deserializedObject.Code;
                SessionType = deserializedObject.SessionType;
                VibrateController = deserializedObject.VibrateController;
            }
        }
    }
}
