/*
 * Binds at construction to the current default endpoint for one flow and role. Every read and
 * write then goes straight to Core Audio, either for the endpoint itself or for one application
 * session by index. Volumes are scaled between the 0 to 100 range callers use and the scalar Core
 * Audio stores.
 */
using CoreAudio;

namespace TelteVel.Models
{
    /// <summary>
    /// The default audio endpoint of one data flow and role, and its application sessions, through
    /// Core Audio. Volumes are on a 0 to 100 scale: Core Audio's scalar times 100.
    /// </summary>
    internal class AudioController
    {
        private readonly MMDevice _device;

        public AudioController(EDataFlow dataFlow, ERole role)
        {
            // The enum values are cast to the same numbers Core Audio uses (eRender 0, eCapture 1;
            // eConsole 0, eMultimedia 1, eCommunications 2). The endpoint is fixed here, so a
            // later change of default is not followed.
            _device = new MMDeviceEnumerator().GetDefaultAudioEndpoint((int)dataFlow, (int)role);
        }

        public bool   GetMasterVolumeMute()                     { return _device.EndpointVolume.Mute; }
        public void   SetMasterVolumeMute(bool mute)            { _device.EndpointVolume.Mute = mute; }
        /// <summary>
        /// A scalar of 0.35 reads as about 35, subject to float rounding.
        /// </summary>
        public float? GetMasterVolume()                         { return _device.EndpointVolume.MasterVolumeLevelScalar * 100; }
        /// <summary>
        /// Setting 50 stores 0.5; values outside 0 to 100 are passed on unchecked.
        /// </summary>
        public void   SetMasterVolume(float volume)             { _device.EndpointVolume.MasterVolumeLevelScalar = volume / 100; }
        public int    GetApplicationsCount()                    { return _device.GetSessionCount(); }
        /// <summary>
        /// The index runs from 0 to GetApplicationsCount() minus 1.
        /// </summary>
        public bool?  GetApplicationMute(int index)             { return _device.GetSimpleAudioVolume(index).Mute; }
        public void   SetApplicationMute(int index, bool mute)  { _device.GetSimpleAudioVolume(index).Mute = mute; }
        public float? GetApplicationVolume(int index)           { return _device.GetSimpleAudioVolume(index).MasterVolumeLevelScalar * 100; }
        public void   SetApplicationVolume(int index, float volume) { _device.GetSimpleAudioVolume(index).MasterVolumeLevelScalar = volume / 100; }
    }
}
