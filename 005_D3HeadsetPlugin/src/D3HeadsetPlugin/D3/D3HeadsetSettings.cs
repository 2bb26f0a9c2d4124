/*
 * Holds one headset's serializable settings: a mixer map of levels keyed by index, plus preamp,
 * preset, mic, intensity and pulsation numbers. The constructors differ in which values they take.
 * Any value not passed keeps its field default: mic 50, intensity 3, and preamp and preset 0. Only
 * the one-argument constructor fills the mixer with defaults and derives pulsation from the
 * headset flag.
 */
using System;
using System.Collections.Generic;
using PluginAbstract;

namespace D3HeadsetPlugin.D3
{
    [Serializable]
    public class D3HeadsetSettings : PluginSettings
    {
        private readonly Dictionary<int, int> mixer;
        private readonly int preamp;
        private readonly int preset;
        private readonly int mic = 50;
        private readonly int intensity = 3;
        private int pulsation;

        public D3HeadsetSettings(bool isD3Headset)
        {
            // The mixer gets five entries, keys 0 to 4, each at level 50.
            mixer = MakeDefault();
            pulsation = isD3Headset ? 2 : 0;
        }

        public D3HeadsetSettings(Dictionary<int, int> mixer, int intensity, int pulsation, bool isD3Headset)
        {
            // The caller's map is kept by reference, so later changes the caller makes to it show
            // through Mixer.
            this.mixer = mixer;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }

        public D3HeadsetSettings(Dictionary<int, int> mixer, int preset, int intensity, int pulsation, bool isD3Headset)
        {
            this.mixer = mixer;
            this.preset = preset;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }

        public D3HeadsetSettings(Dictionary<int, int> mixer, int preamp, int preset, int mic, int intensity,
            int pulsation, bool isD3Headset)
        {
            this.mixer = mixer;
            this.preamp = preamp;
            this.preset = preset;
            this.mic = mic;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }

        public Dictionary<int, int> Mixer
        {
            get { return mixer; }
        }

        public int Preamp
        {
            get { return preamp; }
        }

        public int Preset
        {
            get { return preset; }
        }

        public int Mic
        {
            get { return mic; }
        }

        public int Intensity
        {
            get { return intensity; }
        }

        public int Pulsation
        {
            get { return pulsation; }
            // This is the only setter, so pulsation is the one value that can change after
            // construction.
            set { pulsation = value; }
        }

        /// <summary>
        /// The text covers only intensity and pulsation; the mixer, preamp, preset and mic are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Headset settings Intensity:{0} Pulsation:{1}", intensity, pulsation);
        }

        /// <summary>
        /// Each call builds a new map, so one instance's mixer changes never reach another
        /// instance.
        /// </summary>
        public static Dictionary<int, int> MakeDefault()
        {
            var levels = new Dictionary<int, int>();
            for (int i = 0; i < 5; i++)
            {
                levels.Add(i, 50);
            }

            return levels;
        }
    }
}
